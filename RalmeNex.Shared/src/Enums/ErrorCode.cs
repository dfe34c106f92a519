/*
 * Error and status codes with explicit values 0 to 15, followed by alternative names that reuse
 * those values.
 */
namespace RalmeNex.Enums
{
    public enum ErrorCode {
        Download_Failed = 0,
        VirtualBox_Not_Found = 1,
        VirtualBox_Not_Supported = 2,
        Webdriver_Error = 3,
        Safari_macos = 4,
        VirtualBox_Error = 5,
        /// <summary>
        /// OK is 6 and sits among the failures, so zero is Download_Failed, not success: an unset
        /// ErrorCode reads as a failed download.
        /// </summary>
        OK = 6,
        VM_Not_Found = 7,
        IIS_Installed = 8,
        InstallationCorrupted = 9,
        InstallationCorruptedWarnOnly = 10,
        NoNetworkAccess = 11,
        Internal = 12,
        CHROME_ON_WINDOWS_RUNNING_UNDER_LINUX = 13,
        LAYOUT_NOT_POSSIBLE = 14,
        LAYOUT_NOT_SUPPORTED = 15,
        /// <summary>
        /// Each alias has the value of its target, so the two compare equal; calling ToString on
        /// such a value may return any of the names that share it.
        /// </summary>
        DownloadFailed = Download_Failed,
        VirtualBoxNotFound = VirtualBox_Not_Found,
        VirtualBox_Not_Installed = VirtualBox_Not_Found,
        VirtualBoxNotSupported = VirtualBox_Not_Supported,
        DriverLaunchFailed = Webdriver_Error,
        SafariOnMacOS = Safari_macos,
        SAFARI_MACOS = Safari_macos,
        SAFARI_OS_MACOS = Safari_macos,
        VirtualBoxFailed = VirtualBox_Error,
        VIRTUALBOX_CONNECTION_ERROR = VirtualBox_Error,
        /// <summary>
        /// VM_NOT_RUNNING is the same value as VirtualBox_Error (5), so code cannot tell the two
        /// apart.
        /// </summary>
        VM_NOT_RUNNING = VirtualBox_Error,
        UNKNOWN_ERROR = Internal
    }
}
