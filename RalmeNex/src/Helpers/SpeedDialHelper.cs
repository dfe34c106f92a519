/*
 * Counts how often each browser is selected and returns the most-used ones for a speed dial,
 * keeping the counts in a static dictionary loaded lazily from a serialized file. The first
 * BrowserSelected call after start-up is not counted. Each later call adds one to that browser's
 * count and rewrites the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RalmeNex.Shared.Helper;
using ProtoBuf;

namespace RalmeNex.Helpers
{
    public static class SpeedDialHelper
    {
        private static IDictionary<string, int> speedDials;

        private static string Path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + System.IO.Path.DirectorySeparatorChar +  (PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex") + System.IO.Path.DirectorySeparatorChar +  "SpeedDials.dat";

        /// <summary>
        /// Set by the static constructor and cleared by the first BrowserSelected call in the
        /// process.
        /// </summary>
        private static bool firstRun;

        static SpeedDialHelper()
        {
            firstRun = true;
        }

        public static IList<string> GetSpeedDialBrowsers(int count)
        {
            LoadSpeedDialsFromDisk();
            // Highest counts come first: counts A=5, B=2, C=7 with count 2 give C, then A. Ties
            // follow the dictionary's enumeration order.
            return speedDials.OrderByDescending(o => o.Value).Take(count).Select(o => o.Key).ToList();
        }

        public static void BrowserSelected(string browser)
        {
            LoadSpeedDialsFromDisk();

            if (firstRun)
            {
                // The first selection still loads the counts, but it never reaches the dictionary
                // or the file.
                firstRun = false;
                return;
            }

            if(speedDials.ContainsKey(browser))
            {
                speedDials[browser] = speedDials[browser] + 1;
            }
            else
            {
                speedDials.Add(browser, 1);
            }

            SaveSpeedDialsToDisk();
        }

        private static void LoadSpeedDialsFromDisk()
        {
            if (speedDials == null)
            {
                try
                {
                    if (!File.Exists(Path))
                    {
                        CreateNewSpeedDial();
                    }
                    else
                    {
                        try
                        {
                            // Any failure reading or parsing the file deletes it and starts again
                            // with no counts.
                            speedDials = SerializerHelper.Deserialize<IDictionary<string, int>>(File.ReadAllBytes(Path));
                        }
                        catch (Exception)
                        {
                            File.Delete(Path);
                            CreateNewSpeedDial();
                        }

                    }
                }
                catch (NullReferenceException)
                {
                    CreateNewSpeedDial();
                }
            }
        }

        private static void CreateNewSpeedDial()
        {
            speedDials = new Dictionary<string, int>();
            SaveSpeedDialsToDisk();
        }

        private static void SaveSpeedDialsToDisk()
        {

            byte[] bytes = SerializerHelper.Serialize(speedDials);
            try
            {
                File.WriteAllBytes(Path, bytes);
            }
            catch (IOException)
            {

            }
            
        }
    }
}
