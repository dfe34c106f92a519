/*
 * Message payload carrying a script string to be executed.
 */
using RalmeNex.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class ExecuteJavascriptRequested
    {
        public string Script { get; set; }
    }
}
