/*
 * Holds Selenium settings in a static property. They are loaded from SeleniumSettings.dat under
 * local application data, or created with defaults when the file is missing or its protobuf data
 * is truncated or malformed. Load must run before Save: Save opens the file with
 * FileMode.Truncate, which fails on a missing file, and the resulting IOException is swallowed.
 */
using RalmeNex.Shared.Helper;
using RalmeNex.Shared.Models;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;

namespace RalmeNex.Helpers
{
    public class SeleniumSettingsHelper
    {
        public static SeleniumSettings SeleniumSettings { get; set; }

        public static SeleniumSettings LoadSeleniumSettings()
        {
            // The folder name follows PlatformHelper.IsMultibrowser, matching the path rebuilt in
            // SaveSeleniumSettings.
            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + (PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex") + Path.DirectorySeparatorChar + "SeleniumSettings.dat";
            try
            {
                if (!File.Exists(filePath))
                {
                    CreateNewSeleniumSettings(filePath);
                }
                else
                {
                    // Only truncated or malformed protobuf data resets the file; other read errors
                    // propagate, except the NullReferenceException caught below.
                    try
                    {
                        SeleniumSettings = SerializerHelper.Deserialize<SeleniumSettings>(File.ReadAllBytes(filePath));
                    }
                    catch (EndOfStreamException)
                    {
                        File.Delete(filePath);
                        CreateNewSeleniumSettings(filePath);
                    }
                    catch (ProtoException)
                    {
                        File.Delete(filePath);
                        CreateNewSeleniumSettings(filePath);
                    }
                }
            }
            catch (NullReferenceException)
            {
                CreateNewSeleniumSettings(filePath);
            }

            return SeleniumSettings;
        }

        public static void CreateNewSeleniumSettings(string path)
        {
            // Defaults: hub mode on localhost port 4444, one max session, no browsers, and an
            // empty hub address and log.
            var settings = new SeleniumSettings()
            {
                Browsers = new List<string>(),
                BrowserTimeoutValue = 300,
                CleanUPCycleValue = 5000,
                ConnectToHubAt = string.Empty,
                HostValue = "localhost",
                IsHub = true,
                LogValue = string.Empty,
                MaxSessionsValue = 1,
                NewSessionTimeoutValue = -1,
                PortValue = 4444,
                SessionTimeoutValue = 1800
            };

            var data = SerializerHelper.Serialize(settings);
            try
            {
                File.WriteAllBytes(path, data);
            }
            catch (IOException) { }

            // Assigned even when the write failed, so the defaults still apply in memory.
            SeleniumSettings = settings;
        }

        public static void SaveSeleniumSettings()
        {
            var pathBase = PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex";
            var filePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + pathBase + Path.DirectorySeparatorChar + "SeleniumSettings.dat";
            // Serializes whatever SeleniumSettings holds, so callers edit the property first and
            // then save.
            var serializedData = SerializerHelper.Serialize<SeleniumSettings>(SeleniumSettings);
            try
            {
                // Truncate empties the existing file before the new bytes are written; access and
                // IO errors are ignored.
                using (var fs = new FileStream(filePath, FileMode.Truncate))
                {
                    fs.Write(serializedData, 0, serializedData.Length);
                }
            }
            catch (UnauthorizedAccessException) { }
            catch (IOException) { }

        }
    }
}
