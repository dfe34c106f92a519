/*
 * Message bundling an exception with class and method names, a log text and a stack trace.
 */
using System;

namespace RalmeNex.MessageBus.Messages
{
    public class ExceptionOccured
    {
        public string ClassName { get; set; }
        public string MethodName { get; set; }
        public Exception Exception { get; set; }
        public string Log { get; set; }
        public string StackTrace { get; set; }
    }
}
