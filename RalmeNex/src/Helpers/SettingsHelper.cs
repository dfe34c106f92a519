/*
 * Keeps one process-wide settings object that is loaded from a serialized file in the user's local
 * application data folder, and exposes its fields through static properties. The static
 * constructor loads the object before any member is used. If the file is missing or fails to
 * deserialize, a default object with a fixed resolution list is built and written instead. Most
 * setters store a new value only when it differs from the current one, then rewrite the whole file
 * through SaveSettings. Loading and saving build the same path from a subfolder chosen by
 * PlatformHelper.IsMultibrowser.
 */
using RalmeNex.Shared.Helper;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Models;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;

namespace RalmeNex.Helpers
{
    /// <summary>
    /// Contains settings for the application.
    /// </summary>
    public static class SettingsHelper
    {
        /// <summary>
        /// Every property reads and writes this shared object. LoadSettings or CreateNewSettings
        /// assign it, and the static constructor runs them before any property is accessed.
        /// </summary>
        private static Settings settings;

        /// <summary>
        /// Gets or sets the address of the proxy.
        /// </summary>
        /// <value>The proxy address.</value>
        public static String ProxyAddress
        {
            get { return settings.proxyAddress; }
            set
            {
                // Skipping equal values avoids rewriting the file. String inequality compares
                // text, so assigning the same proxy address again does not trigger a save.
                if (settings.proxyAddress != value)
                {
                    settings.proxyAddress = value;
                    SettingsHelper.SaveSettings();
                }
            }
        }

        public static String ProxyScript
        {
            get { return settings.proxyScript; }
            set
            {
                if (settings.proxyScript != value)
                {
                    settings.proxyScript = value;
                    SettingsHelper.SaveSettings();
                }
            }
        }

        /// <summary>
        /// Gets or sets the port of the proxy.
        /// </summary>
        /// <value>The proxy port.</value>
        public static int ProxyPort
        {
            get { return settings.proxyPort; }
            set
            {
                // Each changed value writes the full settings file, not just this field. Setting
                // several proxy properties in a row therefore writes the file once per changed
                // property.
                if (settings.proxyPort != value)
                {
                    settings.proxyPort = value;
                    SettingsHelper.SaveSettings();
                }
            }
        }

        /// <summary>
        /// Gets or sets the proxy username.
        /// </summary>
        /// <value>The proxy username.</value>
        public static String ProxyUsername
        {
            get { return settings.proxyUsername; }
            set
            {
                if (settings.proxyUsername != value)
                {
                    settings.proxyUsername = value;
                    SettingsHelper.SaveSettings();
                }
            }
        }

        /// <summary>
        /// Gets or sets the proxy password.
        /// </summary>
        /// <value>The proxy password.</value>
        public static String ProxyPassword
        {
            get { return settings.proxyPassword; }
            set
            {
                if (settings.proxyPassword != value)
                {
                    settings.proxyPassword = value;
                    SettingsHelper.SaveSettings();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the proxy should be set manually.
        /// </summary>
        /// <value><c>true</c> if proxy should be set manually, <c>false</c> if automatic.</value>
        public static Boolean ManualProxyConfiguration
        {
            get { return settings.manualProxyConfiguration; }
            set
            {
                if (settings.manualProxyConfiguration != value)
                {
                    settings.manualProxyConfiguration = value;
                    SettingsHelper.SaveSettings();
                }
            }
        }

        public static Boolean HideUpdateReminder
        {
            get { return settings.hideUpdateReminder; }
            set
            {
                if (settings.hideUpdateReminder != value)
                {
                    settings.hideUpdateReminder = value;
                    SettingsHelper.SaveSettings();
                }
            }
        }

        public static Boolean DisableCommunication
        {
            get { return settings.disableCommunication; }
            set
            {
                if (settings.disableCommunication != value)
                {
                    settings.disableCommunication = value;
                    SettingsHelper.SaveSettings();
                }
            }
        }

        /// <summary>
        /// Gets or sets the supproted resolutions.
        /// </summary>
        /// <value>The resolutions.</value>
        public static List<String> Resolutions
        {
            // The getter returns the live list. Adding to or removing from it changes the stored
            // settings in memory, but nothing is written until SaveSettings runs.
            get { return settings.resolutions; }
            set
            {
                // Unlike the other setters, there is no equality check here. Every assignment
                // saves, even when the same list instance is assigned again.
                settings.resolutions = value;
                SettingsHelper.SaveSettings();
            }
        }

        public static Boolean AutomaticUpdateCheck
        {
            get { return settings.automaticUpdateCheck; }
            set
            {
                if (settings.automaticUpdateCheck != value)
                {
                    settings.automaticUpdateCheck = value;
                    SettingsHelper.SaveSettings();
                }
            }
        }

        /// <summary>
        /// The four window geometry properties save independently. Updating left, top, width and
        /// height together can write the file up to four times.
        /// </summary>
        public static int WindowPosition_Left
        {
            get { return settings.windowPosition_Left; }
            set
            {
                if (settings.windowPosition_Left != value)
                {
                    settings.windowPosition_Left = value;
                    SettingsHelper.SaveSettings();
                }
            }
        }

        public static int WindowPosition_Top
        {
            get { return settings.windowPosition_Top; }
            set
            {
                if (settings.windowPosition_Top != value)
                {
                    settings.windowPosition_Top = value;
                    SettingsHelper.SaveSettings();
                }
            }
        }

        public static int WindowSize_Width
        {
            get { return settings.windowSize_Width; }
            set
            {
                if (settings.windowSize_Width != value)
                {
                    settings.windowSize_Width = value;
                    SettingsHelper.SaveSettings();
                }
            }
        }

        public static int WindowSize_Height
        {
            get { return settings.windowSize_Height; }
            set
            {
                if (settings.windowSize_Height != value)
                {
                    settings.windowSize_Height = value;
                    SettingsHelper.SaveSettings();
                }
            }
        }

        public static Boolean DownloadNotificationShown
        {
            get { return settings.downloadNotificationShown; }
            set
            {
                if (settings.downloadNotificationShown != value)
                {
                    settings.downloadNotificationShown = value;
                    SettingsHelper.SaveSettings();
                }
            }
        }

        public static string BrowsersPath
        {
            get
            {
                // When no path is stored, a default is computed on every read and is not written
                // back. For example, on Windows without multibrowser mode it is
                // CommonApplicationData combined with "RalmeNex". Mac and all other platforms both
                // use LocalApplicationData.
                if (string.IsNullOrEmpty(settings.browsersPath))
                {
                    string subfolder = (PlatformHelper.IsMultibrowser)? "MultiBrowser" : "RalmeNex";
                    switch (PlatformHelper.RunningPlatform())
                    {
                        case Platform.Windows:
                            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), subfolder);
                        case Platform.Mac:
                            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), subfolder);
                        default:
                            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), subfolder);
                    }
                }
                else
                    return settings.browsersPath;
            }
            set
            {
                // Equals is called on the incoming value, so a stored path that is null counts as
                // different and the new value is saved.
                if (!value.Equals(settings.browsersPath))
                {
                    settings.browsersPath = value;
                    SettingsHelper.SaveSettings();
                }
            }
        }

        public static bool UseVMProxy
        {
            get { return settings.useVMProxy; }
            set
            {
                // For bool, Equals compares the values, so this behaves like the != checks in the
                // other setters.
                if (!value.Equals(settings.useVMProxy))
                {
                    settings.useVMProxy = value;
                    SettingsHelper.SaveSettings();
                }
            }
        }

        /// <summary>
        /// The static constructor runs once, before the first use of any member. The properties
        /// rely on this to dereference the settings field without checks.
        /// </summary>
        static SettingsHelper()
        {
            LoadSettings();
        }

        /// <summary>
        /// Saves the current settings to disk.
        /// </summary>
        public static void SaveSettings() 
        {
            string subfolder = (PlatformHelper.IsMultibrowser) ? "MultiBrowser" : "RalmeNex";
            // This path must match the one in LoadSettings, or values saved here would not be
            // found on the next start.
            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + subfolder + Path.DirectorySeparatorChar + "Settings.dat";
            byte[] data = SerializerHelper.Serialize(settings);
            // A failed write is ignored. The in-memory values stay changed while the file keeps
            // its previous content, so the change is lost at the next start.
            try
            {
                // FileMode.Truncate requires an existing file; it is normally created by
                // CreateNewSettings during loading. Truncating also drops old bytes when the new
                // data is shorter. If the file is missing, the resulting FileNotFoundException is
                // an IOException and is caught below.
                using (FileStream st = new FileStream(filePath, FileMode.Truncate))
                {
                    st.Write(data, 0, data.Length);
                }
            }
            catch (UnauthorizedAccessException)
            {
                // The file is open somewhere else...
            }
            catch (IOException)
            {

            }
        }

        /// <summary>
        /// Loads settings from disk.
        /// </summary>
        public static void LoadSettings() 
        {
            string subfolder = (PlatformHelper.IsMultibrowser) ? "MultiBrowser" : "RalmeNex";
            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + subfolder + Path.DirectorySeparatorChar + "Settings.dat";

            try
            {
                // A missing file, as on a first run, goes straight to defaults, and the defaults
                // are written to that path.
                if (!File.Exists(filePath))
                {
                    CreateNewSettings(filePath);
                }
                else
                {
                    try
                    {
                        // The whole file is read into memory and deserialized into a new object.
                        // The field is only replaced if deserialization succeeds.
                        settings = SerializerHelper.Deserialize<Settings>(File.ReadAllBytes(filePath));
                    }
                    catch (System.IO.EndOfStreamException)
                    {
                        // The file is corrupt, delete and create new
                        File.Delete(filePath);
                        // A truncated stream or a protobuf error is treated as corruption. The
                        // file is deleted and replaced with defaults, so every stored value is
                        // lost.
                        CreateNewSettings(filePath);
                    }
                    catch (ProtoBuf.ProtoException)
                    {
                        // The file is corrupt, delete and create new
                        File.Delete(filePath);
                        CreateNewSettings(filePath);
                    }    
                }
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException anywhere in the load also falls back to defaults. Here
                // the file is not deleted first, because File.WriteAllBytes overwrites it.
                CreateNewSettings(filePath);
            }
        }

        /// <summary>
        /// Creates a new settings file on disk.
        /// </summary>
        /// <param name="path">The path to where the settings file is located.</param>
        private static void CreateNewSettings(String path)
        {
            Settings newSettings = new Settings();
            // The list is only filled when the new object has no resolutions. It gets eleven
            // entries: ten width-by-height sizes followed by "Fullscreen".
            if (newSettings.resolutions == null || newSettings.resolutions.Count == 0)
            {
                newSettings.resolutions = new List<String>() {
                        "1024x600",
                        "1024x768",
                        "1280x800",
                        "1280x1024",
                        "1360x768",
                        "1366x768",
                        "1440x900",
                        "1600x900",
                        "1680x900",
                        "1920x1080",
                        "Fullscreen"
                    };
            }

            byte[] data = SerializerHelper.Serialize(newSettings);
            try
            {
                // WriteAllBytes creates or overwrites the file, which gives SaveSettings an
                // existing file to truncate later. The subfolder is not created here. If it does
                // not exist, the DirectoryNotFoundException is an IOException and is caught.
                File.WriteAllBytes(path, data);
            }
            catch (IOException)
            {
                // The file is open somewhere else...
            }
            // The defaults are assigned whether or not the write succeeded, so the application
            // still runs with them in memory when the file cannot be written.
            settings = newSettings;
        }
    }
}
