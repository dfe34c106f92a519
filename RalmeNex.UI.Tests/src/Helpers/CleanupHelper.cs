/*
 * Removes application state that test runs leave behind. It covers licence files in common and
 * local app data, other configuration files and matching subfolders in local app data, named
 * browser folders in both locations, and a VirtualBox VM. Every path is built from
 * TestSettingsHelper.ApplicationName. Existence checks skip anything that is absent, so each
 * method can be called repeatedly.
 */
using System;
using System.IO;
using RalmeNex.Shared.Helper;
using RalmeNex.VirtualBox;

namespace RalmeNex.UI.Tests.Helpers
{
    /// <summary>
    /// Cleanup helper.
    /// </summary>
    public static class CleanupHelper
    {
        /// <summary>
        /// Cleans up the user-wide licence file.
        /// </summary>
        public static void DeleteLicenceFile()
        {
            // Delete in CommonAppData
            var commonAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // This builds CommonApplicationData/RalmeNex/InstallKey.xml when ApplicationName is
            // "RalmeNex".
            var licenceFilepath = Path.Combine(commonAppDataDir, TestSettingsHelper.ApplicationName + Path.DirectorySeparatorChar + "InstallKey.xml");
            if (File.Exists(licenceFilepath))
            {
                File.Delete(licenceFilepath);
            }

            // Delete in LocalAppData
            var localAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            localAppDataDir = Path.Combine(localAppDataDir, TestSettingsHelper.ApplicationName);
            if (File.Exists(Path.Combine(localAppDataDir, "InstallKey.xml")))
            {
                File.Delete(Path.Combine(localAppDataDir, "InstallKey.xml"));
            }
        }

        /// <summary>
        /// Cleans up the configuration files.
        /// </summary>
        public static void DeleteConfigurationFiles()
        {
            var localAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            localAppDataDir = Path.Combine(localAppDataDir, TestSettingsHelper.ApplicationName);
            if (Directory.Exists(localAppDataDir))
            {
                foreach (var file in Directory.GetFiles(localAppDataDir))
                {
                    // A file that cannot be deleted, for example a locked one, is skipped so the
                    // remaining files are still tried. Directory deletion below has no such guard,
                    // and its errors propagate.
                    try
                    {
                        // This is a substring test on the full path, so the licence file survives
                        // here and only DeleteLicenceFile removes it.
                        if (!file.Contains("InstallKey.xml"))
                        {
                            File.Delete(file);
                        }                        
                    }
                    catch (Exception) { }

                }

                foreach (var directory in Directory.GetDirectories(localAppDataDir))
                {
                    // Only subfolders whose path contains "RalmeNex.exe_" are removed recursively;
                    // all others are left.
                    if (directory.Contains(TestSettingsHelper.ApplicationName + ".exe_"))
                    {
                        Directory.Delete(directory, true);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a browser folder in both global and specific app data
        /// </summary>
        /// <param name="name">Name.</param>
        public static void DeleteBrowserFolder(string name)
        {
            var commonAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            commonAppDataDir = Path.Combine(commonAppDataDir, TestSettingsHelper.ApplicationName, "browsers");
            // For a name of "chrome", the path is CommonApplicationData/RalmeNex/browsers/chrome;
            // the same layout is then used under LocalApplicationData.
            commonAppDataDir = Path.Combine(commonAppDataDir, name);
            if (Directory.Exists(commonAppDataDir))
            {
                Directory.Delete(commonAppDataDir, true);
            }

            var localAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            localAppDataDir = Path.Combine(localAppDataDir, TestSettingsHelper.ApplicationName, "browsers");
            localAppDataDir = Path.Combine(localAppDataDir, name);
            if (Directory.Exists(localAppDataDir))
            {
                Directory.Delete(localAppDataDir, true);
            }
        }

        /// <summary>
        /// Deletes the virtual machine.
        /// </summary>
        /// <param name="name">Name.</param>
        public static void DeleteVM(string name)
        {
            // On Windows 10 it returns before any VirtualBox session is opened.
            if (PlatformHelper.IsWindows10())
            {
                return;
            }

            var sdk = new VirtualBoxSDK();
            if (sdk.IsVMAvailable(name))
            {
                sdk.DeleteVM(name);
            }
            // Logoff runs whether or not the VM existed.
            sdk.Logoff();
        }
    }
}
