/*
 * Keeps up to ten recent live tests, each one browser at one address and size, in a static list
 * that is loaded lazily from its own serialized file and saved after every accepted addition.
 * Entries are stored oldest first and returned newest first. OnChanged fires with a null sender
 * before each save.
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
    public static class RecentLiveTestsHelper
    {
        private static IList<LiveTestModel> recentLiveTests;

        private static string Path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + System.IO.Path.DirectorySeparatorChar + (PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex") + System.IO.Path.DirectorySeparatorChar + "RecentLiveTests2.dat";
        private static int MAX_RECENT_LIVE_TESTS = 10;

        public static event EventHandler<EventArgs> OnChanged;
        
        public static IList<LiveTestModel> GetLiveTests()
        {
            LoadFromDisk();
            return recentLiveTests.Reverse().ToList();
        }

        public static void AddLiveTest(LiveTestModel model)
        {
            // If the list has not been loaded yet, the addition is dropped instead of loading the
            // list first.
            if (recentLiveTests == null) return; 
            // A duplicate needs the same browser, address, width and height; any difference adds a
            // new entry.
            if (recentLiveTests.Any(o => o.Browser.Equals(model.Browser) && o.Url.Equals(model.Url) && model.Width.Equals(o.Width) && model.Height.Equals(o.Height))) return;

            recentLiveTests.Add(model);
            if (recentLiveTests.Count > MAX_RECENT_LIVE_TESTS)
            {
                recentLiveTests.RemoveAt(0);
            }

            OnChanged?.Invoke(null, EventArgs.Empty);
                
            SaveToDisk();
        }

        public static void LoadFromDisk()
        {
            if (recentLiveTests == null)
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
                            // Any read or parse failure deletes the file and starts an empty list;
                            // if the delete itself fails, the exception leaves this method.
                            recentLiveTests = SerializerHelper.Deserialize<IList<LiveTestModel>>(File.ReadAllBytes(Path));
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
            recentLiveTests = new List<LiveTestModel>();
            SaveToDisk();
        }

        private static void SaveToDisk()
        {

            // IO failures during the write are ignored, and the in-memory list stays in use for
            // the session.
            byte[] bytes = SerializerHelper.Serialize(recentLiveTests);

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
