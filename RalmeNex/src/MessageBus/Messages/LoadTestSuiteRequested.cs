/*
 * Message giving a suite path plus run-after-load, browser, result-path and video options.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class LoadTestSuiteRequested
    {
        public string Path { get; set; }
        public bool RunAfterLoad { get; set; }
        public string[] Browsers { get; set; }
        public string ResultPath { get; set; }

        public bool RecordVideo { get; set; }
    }
}
