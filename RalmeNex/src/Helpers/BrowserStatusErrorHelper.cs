/*
 * Turns an ErrorCode into status text from the Texte resources, adding the caller's errorMessage
 * for some codes.
 */
using RalmeNex.Enums;
using RalmeNex.Resources;
using System;
using RalmeNex.Shared.Helper;
using RalmeNex.Shared.Enums;

namespace RalmeNex.Helpers
{
    public static class BrowserStatusErrorHelper
    {
        public static string GetStatusText(ErrorCode error, string errorMessage)
        {
            switch (error)
            {
                case ErrorCode.SafariOnMacOS:
                    return Texte.Safari_MacOS;
                case ErrorCode.DownloadFailed:
                    // Download, driver and VirtualBox launch failures add errorMessage after two
                    // newlines, which leaves one blank line under the resource text.
                    return Texte.Download_Failed + Environment.NewLine + Environment.NewLine + errorMessage; 
                case ErrorCode.DriverLaunchFailed:
                    return Texte.Webdriver_Failed + Environment.NewLine + Environment.NewLine + errorMessage;
                case ErrorCode.VirtualBoxFailed:
                    return Texte.VirtualBox_Launch_Failed + Environment.NewLine + Environment.NewLine + errorMessage;
                case ErrorCode.VirtualBoxNotSupported:
                    return Texte.VirtualBox_Not_Supported;
                case ErrorCode.VirtualBoxNotFound:
                    // Only this case checks the platform: Windows gets its own text, and any other
                    // platform gets the Linux/macOS variant.
                    if (PlatformHelper.RunningPlatform() == Platform.Windows) return Texte.VirtualBox_Not_Found;
                    return Texte.VirtualBox_Not_Found_Linux_MacOS;
                // Any other code returns errorMessage unchanged, so a null message stays null.
                default:
                    return errorMessage;
            }
        }


    }
}
