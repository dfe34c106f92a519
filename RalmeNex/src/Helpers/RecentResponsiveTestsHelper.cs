/*
 * Keeps up to ten recent responsive tests in a static list saved to RecentResponsiveTests.dat
 * under local application data, loaded on first use. Adding ignores command-line runs and
 * duplicates, appends the model, trims the oldest entry, raises OnChanged and saves. Reading
 * returns a newest-first copy.
 */
using RalmeNex.MessageBus.Messages;
using RalmeNex.Models;
using RalmeNex.Shared.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace RalmeNex.Helpers
{
    public static class RecentResponsiveTestsHelper
    {
        private static IList<ResponsiveTestModel> recentResponsiveTests;
        public static event EventHandler<EventArgs> OnChanged;
        private static string Path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + System.IO.Path.DirectorySeparatorChar + (PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex") + System.IO.Path.DirectorySeparatorChar + "RecentResponsiveTests.dat";
        private static int MAX_RECENT_RESPONSIVE_TESTS = 10;

        public static IList<ResponsiveTestModel> GetResponsiveTests()
        {
            LoadFromDisk();
            return recentResponsiveTests.Reverse().ToList();
        }

        public static void AddResponsiveTest(ResponsiveTestModel model) 
        {
            // Tests started from the command line are never recorded or saved.
            if (model.FromCommandLine) return;

            LoadFromDisk();

            foreach (var test in recentResponsiveTests)
            {
                // An entry counts as a duplicate only with the same Url, the same browser count
                // and equal browsers at each index.
                if (!test.Url.Equals(model.Url))
                    continue;

                if (test.Browsers.Count() != model.Browsers.Count())
                    continue;

                var diff = false;

                for (var x = 0; x < test.Browsers.Count(); x++)
                {
                    // Order matters here: [a,b] and [b,a] differ, so both get stored, unlike the
                    // analytics check.
                    if (!test.Browsers[x].Equals(model.Browsers[x])) diff = true;
                }

                // One matching entry ends the add with no save and no event.
                if (!diff) return;
            }
                
            recentResponsiveTests.Add(model);

            if (recentResponsiveTests.Count > MAX_RECENT_RESPONSIVE_TESTS)
            {
                // The oldest entry is at index 0; an eleventh add drops it, which leaves ten.
                recentResponsiveTests.RemoveAt(0);
            }

            OnChanged?.Invoke(null, EventArgs.Empty);

            SaveToDisk();
        }

        public static void LoadFromDisk()
        {
            // The list is cached after the first load, and later calls never reread the file.
            if (recentResponsiveTests == null)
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
                            recentResponsiveTests = SerializerHelper.Deserialize<IList<ResponsiveTestModel>>(File.ReadAllBytes(Path));
                        }
                        catch (Exception)
                        {
                            // Any read or deserialize failure deletes the file and saves an empty
                            // list instead.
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
            recentResponsiveTests = new List<ResponsiveTestModel>();
            SaveToDisk();
        }

        private static void SaveToDisk()
        {
            var data = SerializerHelper.Serialize(recentResponsiveTests);
            try
            {
                File.WriteAllBytes(Path, data);
            }
            catch (IOException) { }
        }
    }
}
