/*
 * Message pairing a TestSuite with a Path string.
 */
using RalmeNex.Shared.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class SaveTestSuiteRequested
    {
        public TestSuite Suite { get; set; }
        public string Path { get; set; }
    }
}
