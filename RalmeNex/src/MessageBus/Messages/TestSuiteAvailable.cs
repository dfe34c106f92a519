/*
 * Message carrying a TestSuite with the same run-after-load, result-path and video options as
 * LoadTestSuiteRequested.
 */
using RalmeNex.Shared.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class TestSuiteAvailable
    {
        public TestSuite Suite { get; set; }

        public bool RunAfterLoad { get; set; }

        public string ResultPath { get; set; }

        public bool RecordVideo { get; set; }
    }
}
