namespace RalmeNex.Shared
{
    /// <summary>
    /// Constants shared by all parts of the program.
    /// </summary>
    public static class GlobalConstants
    {
        /// <summary>
        /// Length of the trial period in days.
        /// </summary>
        public const int DAYS_ALLOWED = 14;
    }
}
