/*
 * Starts the application under test as a child process, using a different launcher per platform,
 * and always appends -remote and a -port switch so that RemoteHelper can drive it over HTTP. Close
 * first sends the HTTP close request and then ends the process by force. The started process is
 * kept in a static field that LaunchApplication sets and Close reads, so on Windows and Linux
 * Close must come after a launch. With no extra command line, a free port is picked and
 * RemoteHelper.URL is changed to match; otherwise the port is read back from the current URL.
 */
using System.Diagnostics;
using System.Threading;
using RalmeNex.Shared.Helper;
using System;

namespace RalmeNex.UI.Tests.Helpers
{
    /// <summary>
    /// Application helper.
    /// </summary>
    public static class ApplicationHelper
    {
        private static Process process = null;

        /// <summary>
        /// Launchs the application.
        /// </summary>
        public static void LaunchApplication(string commandline = "")
        {
            process = new Process();

            switch (PlatformHelper.RunningPlatform())
            {
                case Shared.Enums.Platform.Windows:
                    process.StartInfo.FileName = TestSettingsHelper.ApplicationName + ".exe";
                    break;
                case Shared.Enums.Platform.Mac:

                    process.StartInfo.FileName = "open";
                    // The trailing --args makes open hand the later switches to the app bundle
                    // rather than keep them itself.
                    process.StartInfo.Arguments = "../../../RalmeNex.Mac/bin/Release/RalmeNex.Mac.app --args ";
                    break;
                case Shared.Enums.Platform.Linux:
                    process.StartInfo.FileName = "mono";
                    process.StartInfo.Arguments = TestSettingsHelper.ApplicationName + ".exe ";
                    break;
            }

            int port = 0;
            if (!string.IsNullOrEmpty(commandline))
            {
                process.StartInfo.Arguments += commandline;                
                port = Convert.ToInt32(RemoteHelper.URL.Replace("http://127.0.0.1:","").Replace("/",""));
            }
            else
            {
                port = RemoteHelper.FreeTcpPort();                
            }
            process.StartInfo.Arguments += " -remote" + " -port:" + port;
            process.Start();
        }

        /// <summary>
        /// Close this instance.
        /// </summary>
        public static void Close()
        {
            RemoteHelper.Close();
            if (PlatformHelper.RunningPlatform() == Shared.Enums.Platform.Mac)
            {
                // On the Mac the tracked process is open, which exits once it has launched the
                // bundle. The app therefore gets five seconds after the close request and is then
                // ended by name.
                Thread.Sleep(5000);
                try
                {
                    Process mac = new Process
                    {
                        StartInfo = { FileName = "killall", Arguments = "RalmeNex.Mac" }
                    };
                    mac.Start();
                    mac.WaitForExit();
                }
                catch (Exception)
                {

                }
            } else
            {
                process.WaitForExit(5000);
                try
                {
                    // If the app has already exited, Kill throws, and that error is swallowed.
                    process.Kill();
                }
                catch (Exception)
                {

                }
            }
        }

    }
}
