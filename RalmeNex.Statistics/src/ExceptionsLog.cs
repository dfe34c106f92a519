/*
 * Holds one exception report: where it was raised, its message, stack trace and extra log text,
 * program version, OS details and install key, serialized as JSON for upload.
 */
using System;

namespace RalmeNex.Statistics
{
    public class ExceptionsLog
    {
        public DateTime Occured { get; set; }
        public string ClassName { get; set; }
        public string MethodName { get; set; }
        public string Message { get; set; }
        public string Stacktrace { get; set; }
        public string Log { get; set; }
        public string Version { get; set; }
        public string OSPlatform { get; set; }
        public string OSVersion { get; set; }
        public string OSArchitecture { get; set; }
        public string InstallKey { get; set; }
    }


}
