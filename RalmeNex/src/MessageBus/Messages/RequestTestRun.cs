/*
 * StatisticsService counts each one as a Run_Test event; the fields give suite, case, result
 * location and video recording choice.
 */
using RalmeNex.Shared.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class RequestTestRun
    {
        public TestSuite TestSuite { get; set; }
        public TestCase TestCase { get; set; }
        public bool RunAutomatically { get; set; }
        public string ResultPath { get; set; }
        public bool RecordVideo { get; set; }
    }
}
