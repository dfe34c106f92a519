/*
 * Keeps up to ten recent compare tests in a static list that is loaded lazily from a serialized
 * file in the local application-data folder and rewritten after each addition. The list is stored
 * oldest first and returned newest first. OnChanged is raised with a null sender after each
 * accepted addition, before the save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RalmeNex.Models;
using RalmeNex.Shared.Helper;
using ProtoBuf;

namespace RalmeNex.Helpers
{
    public static class RecentCompareTestsHelper
    {
        private static IList<CompareTestModel> recentCompareTests;

        private static string Path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + System.IO.Path.DirectorySeparatorChar + (PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex") + System.IO.Path.DirectorySeparatorChar +  "RecentCompareTests2.dat";
        private static int MAX_RECENT_COMPARE_TESTS = 10;

        public static event EventHandler<EventArgs> OnChanged;
        
        public static IList<CompareTestModel> GetCompareTests()
        {
            LoadFromDisk();
            // Reverse here is the LINQ extension on the IList, so the stored order is left
            // unchanged.
            return recentCompareTests.Reverse().ToList();
        }

        /// <summary>
        /// GetCompareTests or LoadFromDisk must have run first, because this method does not load
        /// the list.
        /// </summary>
        public static void AddCompareTest(CompareTestModel model)
        {
            // A test is a duplicate when its address, width, height and browser count match and
            // every stored browser appears in the new test, so browser order does not matter:
            // [A,B] matches [B,A].
            if(recentCompareTests.Any(o => o.Url.Equals(model.Url) && o.Browsers.Length == model.Browsers.Length && o.Browsers.Intersect(model.Browsers).Count() == o.Browsers.Length && o.Width.Equals(model.Width) && o.Height.Equals(model.Height)))
                return;
         
            recentCompareTests.Add(model);
            if (recentCompareTests.Count > MAX_RECENT_COMPARE_TESTS)
            {
                // Index 0 holds the oldest entry, so adding an eleventh test drops the first one
                // added.
                recentCompareTests.RemoveAt(0);
            }

            OnChanged?.Invoke(null, EventArgs.Empty);
            
            SaveToDisk();
        }

        public static void LoadFromDisk()
        {
            if (recentCompareTests == null)
            {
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
                            recentCompareTests = SerializerHelper.Deserialize<IList<CompareTestModel>>(File.ReadAllBytes(Path));
                        }
                        catch (Exception)
                        {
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
        }

        public static void CreateNewRecentList()
        {
            recentCompareTests = new List<CompareTestModel>();
            SaveToDisk();
        }

        private static void SaveToDisk()
        {
            byte[] bytes = SerializerHelper.Serialize(recentCompareTests);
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
