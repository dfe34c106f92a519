/*
 * Groups four message classes: a stop-recording request with no fields, one carrying an updated
 * TestCase, and two that each carry a single TestStep for updates and recordings.
 */
using RalmeNex.Shared.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class StopRecordingRequested
    {
        public StopRecordingRequested()
        {
        }
    }

    public class TestCaseUpdated
    {
        public TestCase TestCase { get; set; }
    }

    public class TestStepUpdated
    {
        public TestStep Step { get; set; }
    }

    public class TestStepRecorded
    {
        public TestStep Step { get; set; }
    }
}
