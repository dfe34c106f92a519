/*
 * Describes one installation and its machine, meaning key, version, edition, OS and CPU details,
 * together with its recorded runs, and is serialized whole when statistics are uploaded.
 */
using System;
using System.Collections.Generic;

namespace RalmeNex.Statistics
{
    public class Installation
    {
        public string InstallKey { get; set; }
        public DateTime InstallDate { get; set; }
        public string Version { get; set; }
        public string Edition { get; set; }
        public string OSLanguage { get; set; }
        public string OSPlatform { get; set; }
        public string OSVersion { get; set; }
        public string OSArchitecture { get; set; }
        public string CPUType { get; set; }
        public int CPUCores { get; set; }
        public List<Run> Run { get; set; }

        public Installation()
        {
            // Starts empty so callers can Add runs without a null check.
            Run = new List<Run>();
        }
    }


}
