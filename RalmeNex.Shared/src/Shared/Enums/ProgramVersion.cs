/*
 * Program editions numbered by position, from None (0) to Version5 (27), followed by aliases that
 * map other names onto those editions.
 */
namespace RalmeNex.Shared.Enums
{
    /// <summary>
    /// Represents the current program version
    /// </summary>
    public enum ProgramVersion
    {
        None = 0,
        Trial,
        Standard,
        Professional,
        Enterprise,
        Manual,
        Studio,
        Runtime,
        MultiBrowser_Trial,
        MultiBrowser_Standard,
        MultiBrowser_Professional,
        MultiBrowser_Offline,
        MultiBrowser_Enterprise,
        MultiBrowser,
        MultiBrowser_Analytics,
        MultiBrowser_Compare,
        MultiBrowser_Screenshots,
        Free,
        Lite,
        Simple,
        Server,
        ServerAdmin,
        MSP,
        TMExpired,
        TMExtended,
        PAID,
        STANDALONE,
        /// <summary>
        /// Version5 is 27 only because of its position, so inserting a member above it renumbers it
        /// and every member after the insertion point.
        /// </summary>
        Version5,
        /// <summary>
        /// No edition known, or no licence.
        /// </summary>
        Undefined = None,
        /// <summary>
        /// Like Undefined, these four names equal None (0), which is the value of any unset
        /// ProgramVersion.
        /// </summary>
        Undifined = None,
        Undetermined = None,
        Default = None,
        NotLicenced = None,
        /// <summary>
        /// All six trial names from here down equal Trial (1).
        /// </summary>
        RalmeNex_Trial = Trial,
        TRIAL = Trial,
        StandardTrial = Trial,
        PremiumTrial = Trial,
        TrialOneBrowser = Trial,
        SubscriptionTrial = Trial,
        ULTIMATE = Enterprise,
        /// <summary>
        /// Desktop browsers only, no mobile devices.
        /// </summary>
        BrowserAndDevice = Free
    }
}
