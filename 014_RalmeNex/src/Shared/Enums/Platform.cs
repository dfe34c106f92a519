namespace RalmeNex.Shared.Enums
{
    /// <summary>
    /// Represents the operating system
    /// </summary>
    public enum Platform
    {
        /// <summary>
        /// Mac is the operating system the Safari error code refers to.
        /// </summary>
        Windows,
        Linux,
        Mac,
    }
}
