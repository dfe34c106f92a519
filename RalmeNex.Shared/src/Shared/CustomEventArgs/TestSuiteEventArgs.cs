/*
 * Event data carrying a single string path in its Path property.
 */
using System;

namespace RalmeNex.Shared.CustomEventArgs
{
    public class TestSuiteEventArgs : EventArgs
    {
        public string Path { get; set; }
    }
}
