/*
 * Message payload wrapping a single newly available test case.
 */
using RalmeNex.Shared.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class NewTestCaseAvailable
    {
        public TestCase TestCase { get; set; }
    }
}
