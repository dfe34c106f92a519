/*
 * Reads "caniuse.json" through the injected file access, deserializes it with Json.NET into
 * CanIUseData and caches the result so later requests skip the read.
 */
using System;
using RalmeNex.Reporting.Data.DataClasses;
using RalmeNex.Reporting.Shared;
using Newtonsoft.Json;

namespace RalmeNex.Reporting.Caniuse
{
    public class CanIUseHelper : ICanIUseHelper
    {
        /// <summary>
        /// Static, so every instance shares one cached copy, filled by the first GetCanIUseData
        /// call on any instance.
        /// </summary>
        private static CanIUseData CanIUseData;
        private readonly IFileSystemAccess access;

        public CanIUseHelper(IFileSystemAccess access)
        {
            if (access == null)
            {
                throw new ArgumentNullException("access");
            }

            this.access = access;
        }

        public CanIUseData GetCanIUseData()
        {
            if (CanIUseData != null)
            {
                return CanIUseData;
            }

            GenerateCanIUseData();
            return CanIUseData;
        }

        private void GenerateCanIUseData()
        {
            CanIUseData = JsonConvert.DeserializeObject<CanIUseData>(this.access.ReadFromFile("caniuse.json"));
        }
    }
}
