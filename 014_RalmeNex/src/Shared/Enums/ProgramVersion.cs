namespace RalmeNex.Shared.Enums
{
    /// <summary>
    /// Represents the current program version
    /// </summary>
    public enum ProgramVersion
    {
        /// <summary>
        /// None is zero, so an unset value reads as no version; the members after it are numbered
        /// implicitly.
        /// </summary>
        None = 0,
        Trial,
        Standard,
        Professional,
        Enterprise,
        Manual,
        Studio,
        Runtime,
        /// <summary>
        /// Adding members in the middle shifts the numbers of all later ones.
        /// </summary>
        MultiBrowser_Trial,
        MultiBrowser_Standard,
        MultiBrowser_Professional,
        MultiBrowser_Offline,
        MultiBrowser_Enterprise
    }
}
