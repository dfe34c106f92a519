/*
 * Keeps an in-memory list of custom devices, mirrored as JSON to a file under local application
 * data. The list loads lazily on the first GetCustomDevices or LoadFromDisk call. Add and remove
 * change the list, raise OnChanged, then rewrite the whole file. Both do nothing until the list
 * has been loaded.
 */
using RalmeNex.Shared.Helper;
using RalmeNex.Shared.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RalmeNex.Shared.Helpers
{
    public static class CustomDevicesHelper
    {
        private static IList<CustomDevice> customDevices;
        /// <summary>
        /// Set once by the static constructor. The folder name depends on IsMultibrowser at that
        /// moment.
        /// </summary>
        private static string Path;

        public static event EventHandler<EventArgs> OnChanged;

        public static IList<CustomDevice> GetCustomDevices()
        {
            LoadFromDisk();
            // Returns a new list, newest first. The device objects are shared with the stored
            // list.
            return customDevices.Reverse().ToList();
        }

        public static void AddCustomDevice(CustomDevice model)
        {
            if (customDevices == null)
                return;

            customDevices.Add(model);
            // The event fires before the save, so handlers run even if the write then fails.
            OnChanged?.Invoke(null, EventArgs.Empty);
            SaveToDisk();
        }

        public static void RemoveCustomDevice(CustomDevice model)
        {
            if (customDevices == null)
                return;

            // Membership uses CustomDevice equality. The event and the save still run when the
            // device is not found.
            if (customDevices.Contains(model))
                customDevices.Remove(model);

            OnChanged?.Invoke(null, EventArgs.Empty);
            SaveToDisk();
        }

        static CustomDevicesHelper()
        {
            Path = 
                          Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                          System.IO.Path.DirectorySeparatorChar +
                          (!PlatformHelper.IsMultibrowser ? @"RalmeNex" : @"MultiBrowser") +
                          System.IO.Path.DirectorySeparatorChar +
                          @"CustomDevices.dat";
        }

        /// <summary>
        /// Loads only once, and later calls do nothing. A missing file gives an empty list that is
        /// written to disk at once. An unreadable file or invalid JSON deletes the file and starts
        /// over with an empty list.
        /// </summary>
        public static void LoadFromDisk()
        {
            if (customDevices == null)
            {
                try
                {
                    if (!File.Exists(Path))
                    {
                        CreateNewRecentList();
                        return;
                    }

                    try
                    {
                        string data = File.ReadAllText(Path);
                        customDevices = JsonConvert.DeserializeObject<IList<CustomDevice>>(data);
                    }
                    catch (Exception)
                    {
                        File.Delete(Path);
                        CreateNewRecentList();
                    }
                }
                catch (NullReferenceException)
                {
                    CreateNewRecentList();
                }
            }
        }

        /// <summary>
        /// Replaces the list with an empty one and overwrites the file, without raising OnChanged.
        /// </summary>
        public static void CreateNewRecentList()
        {
            customDevices = new List<CustomDevice>();
            SaveToDisk();
        }

        /// <summary>
        /// IOException, including a missing directory, is swallowed. The in-memory list then stays
        /// as it is while the file is left unchanged.
        /// </summary>
        private static void SaveToDisk()
        {
            var data = JsonConvert.SerializeObject(customDevices);
            try
            {
                File.WriteAllText(Path, data);
            }
            catch (IOException)
            {
            }
        }
    }
}
