namespace RalmeNex.Enums
{
    /// <summary>
    /// Values are explicit, so keep them stable if they are stored or passed elsewhere.
    /// </summary>
    public enum ErrorCode {
        Download_Failed = 0,
        VirtualBox_Not_Found = 1,
        VirtualBox_Not_Supported = 2,
        Webdriver_Error = 3,
        Safari_macos = 4,
        VirtualBox_Error = 5
    }
}
