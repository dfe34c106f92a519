/*
 * Message payload wrapping the single test case to show.
 */
using RalmeNex.Shared.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class ShowTestCase
    {
        public TestCase TestCase { get; set; }
    }
}
