/*
 * Keeps up to ten recent screenshot tests in a static list saved to RecentScreenshotTests.dat
 * under local application data, loaded on first use. Adding skips duplicates, appends the model,
 * trims the oldest entry, raises OnChanged and saves. Reading returns a newest-first copy.
 */
using RalmeNex.MessageBus.Messages;
using RalmeNex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using RalmeNex.Shared.Helper;

namespace RalmeNex.Helpers
{
    public static class RecentScreenshotTestsHelper
    {
        private static IList<ScreenshotTestModel> recentScreenshotTests;
        public static event EventHandler<EventArgs> OnChanged;
        private static string Path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + System.IO.Path.DirectorySeparatorChar + (PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex") + System.IO.Path.DirectorySeparatorChar + "RecentScreenshotTests.dat";
        private static int MAX_RECENT_SCREENSHOT_TESTS = 10;

        public static IList<ScreenshotTestModel> GetScreenshotTests()
        {
            LoadFromDisk();
            return recentScreenshotTests.Reverse().ToList();
        }

        public static void AddScreenshotTest(ScreenshotTestModel model) 
        {
            LoadFromDisk();

            // A duplicate needs the same Url, the same browsers in any order, and equal
            // FullPageHeight, DelayMS, Width and Height; changing only the delay, for example,
            // gives a new entry.
            if (recentScreenshotTests.Any(o => o.Url.Equals(model.Url) && o.Browsers.Length == model.Browsers.Length && o.Browsers.Intersect(model.Browsers).Count() == o.Browsers.Length &&
                                                 o.FullPageHeight.Equals(model.FullPageHeight) && o.DelayMS.Equals(model.DelayMS) && o.Width.Equals(model.Width) && o.Height.Equals(model.Height))) return;


           recentScreenshotTests.Add(model);

            if (recentScreenshotTests.Count > MAX_RECENT_SCREENSHOT_TESTS)
            {
                // Index 0 holds the oldest entry, which is removed once the count passes ten.
                recentScreenshotTests.RemoveAt(0);
            }

            // Listeners are told before the save, with a null sender because the class is static.
            OnChanged?.Invoke(null, EventArgs.Empty);

            SaveToDisk();
        }

        public static void LoadFromDisk()
        {
            // Reads the file only while the cache is null.
            if (recentScreenshotTests == null) 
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
                            recentScreenshotTests = SerializerHelper.Deserialize<IList<ScreenshotTestModel>>(File.ReadAllBytes(Path));
                        }
                        catch (Exception)
                        {
                            // An unreadable file is deleted and replaced by an empty saved list.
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
            recentScreenshotTests = new List<ScreenshotTestModel>();
            SaveToDisk();
        }

        private static void SaveToDisk()
        {
            var data = SerializerHelper.Serialize(recentScreenshotTests);
            try
            {
                // An IOException on write is ignored, which leaves the in-memory list as the only
                // copy.
                File.WriteAllBytes(Path, data);
            }
            catch (IOException) { }
        }
    }
}
