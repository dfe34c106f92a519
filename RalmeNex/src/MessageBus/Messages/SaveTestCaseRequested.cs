/*
 * Asks for TestCase to be written as Name.btc inside the Path folder.
 */
using RalmeNex.Shared.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class SaveTestCaseRequested
    {
        public TestCase TestCase { get; set; }
        public string Path { get; set; }
    }
}
