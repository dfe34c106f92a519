/*
 * Keeps up to ten recent analytics tests in a static list saved to RecentAnalyticsTests.dat under
 * local application data. The list loads on first use and then stays in memory. Adding skips
 * duplicates, appends the model, trims the oldest entry, raises OnChanged and saves. Reading
 * returns a newest-first copy.
 */
using RalmeNex.MessageBus.Messages;
using RalmeNex.Models;
using RalmeNex.Shared.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RalmeNex.Helpers
{
    public static class RecentAnalyticsTestsHelper
    {
        private static IList<AnalyticsTestModel> recentAnalyticsTests;
        public static event EventHandler<EventArgs> OnChanged;
        private static string Path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + System.IO.Path.DirectorySeparatorChar + (PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex") + System.IO.Path.DirectorySeparatorChar + "RecentAnalyticsTests.dat";
        private static int MAX_RECENT_ANALYTICS_TESTS = 10;

        public static IList<AnalyticsTestModel> GetAnalyticsTests()
        {
            LoadFromDisk();
            // Entries are stored oldest first, so reversing gives newest first; the new List means
            // edits made by callers don't reach the cache.
            return recentAnalyticsTests.Reverse().ToList();
        }

        public static void AddAnalyticsTest(AnalyticsTestModel model) 
        {
            LoadFromDisk();


            // A duplicate has the same Url and browser count, and every browser of the stored
            // entry appears in the model in any order, so [a,b] matches [b,a].
            if (recentAnalyticsTests.Any(o => o.Url.Equals(model.Url) && o.Browsers.Length == model.Browsers.Length && o.Browsers.Intersect(model.Browsers).Count() == o.Browsers.Length )) return;


            recentAnalyticsTests.Add(model);

            if (recentAnalyticsTests.Count > MAX_RECENT_ANALYTICS_TESTS)
            {
                // With ten stored, an eleventh add raises the count to 11 and the oldest entry, at
                // index 0, is dropped.
                recentAnalyticsTests.RemoveAt(0);
            }

            OnChanged?.Invoke(null, EventArgs.Empty);

            SaveToDisk();
        }

        public static void LoadFromDisk()
        {
            // Runs only while the cache is null, so the file is read once per process.
            if (recentAnalyticsTests == null)
                try
                {
                    if (!File.Exists(Path))
                    {
                        CreateNewRecentList();
                    }
                    else
                    {
                        try
                        {
                            recentAnalyticsTests = SerializerHelper.Deserialize<IList<AnalyticsTestModel>>(File.ReadAllBytes(Path));
                        }
                        catch (Exception)
                        {
                            // Any read or deserialize failure deletes the file and writes an empty
                            // list in its place.
                            File.Delete(Path);
                            CreateNewRecentList();
                        }
                    }
                }
                catch (NullReferenceException)
                {
                    CreateNewRecentList();
                }
        }

        public static void CreateNewRecentList()
        {
            recentAnalyticsTests = new List<AnalyticsTestModel>();
            SaveToDisk();
        }

        private static void SaveToDisk()
        {
            var data = SerializerHelper.Serialize(recentAnalyticsTests);
            try
            {
                File.WriteAllBytes(Path, data);
            }
            catch (IOException) { }
        }
    }
}
