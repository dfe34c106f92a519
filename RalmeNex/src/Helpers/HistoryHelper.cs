/*
 * Keeps a list of visited addresses in one static History object, backed by a serialized file in
 * the local application-data folder; the folder depends on whether multibrowser mode is set.
 * LoadHistory must run before AddToHistory, which reads History.Items without a null check. A
 * missing, unreadable or incomplete file is replaced by a fresh history that holds one default
 * address.
 */
using System;
using RalmeNex.Models;
using RalmeNex.Shared.Helper;

namespace RalmeNex.Helpers
{
    public class HistoryHelper
    {
        public static History History { get; set; }

        public static History LoadHistory()
        {
            var folder = (PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex");
            // The folder is not created here; if it is absent, the write in CreateNewHistory fails
            // and that failure is ignored.
            var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + System.IO.Path.DirectorySeparatorChar +  folder + System.IO.Path.DirectorySeparatorChar +  "History.dat";

            try
            {
                if (!System.IO.File.Exists(path))
                {
                    CreateNewHistory(path);
                }
                else
                {
                    try
                    {
                        History = SerializerHelper.Deserialize<History>(System.IO.File.ReadAllBytes(path));

                        // Reading can succeed and still give no object or no item list; both cases
                        // are treated like a missing file.
                        if (History == null || History.Items == null)
                        {
                            CreateNewHistory(path);
                        }


                    }
                    catch (System.IO.EndOfStreamException)
                    {
                        System.IO.File.Delete(path);
                        CreateNewHistory(path);
                    }
                    catch (ProtoBuf.ProtoException)
                    {
                        System.IO.File.Delete(path);
                        CreateNewHistory(path);
                    }
                }
            }
            catch (NullReferenceException)
            {
                CreateNewHistory(path);
            }

            return History;
        }

        public static void CreateNewHistory(string path)
        {
            var history = new History { Items = new System.Collections.Generic.List<string>() };
            history.Items.Add("https://www.vendor.example");
            var bytes = SerializerHelper.Serialize(history);
            try
            {
                // If the write fails, the new history lives only in memory for this session.
                System.IO.File.WriteAllBytes(path, bytes);
            }
            catch (System.IO.IOException)
            {
            }
            History = history;
        }

        public static void AddToHistory(string url)
        {
            // Duplicates are skipped, and the whole file is rewritten each time a new address is
            // added.
            if (!History.Items.Contains(url))
            {
                History.Items.Add(url);

                var folder = (PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex");
                var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + System.IO.Path.DirectorySeparatorChar +  folder + System.IO.Path.DirectorySeparatorChar +  "History.dat";

                var bytes = SerializerHelper.Serialize(History);

                try
                {
                    System.IO.File.WriteAllBytes(path, bytes);
                }
                catch (UnauthorizedAccessException)
                { }
                catch (System.IO.IOException)
                {
                }
            }
        }
    }
}
