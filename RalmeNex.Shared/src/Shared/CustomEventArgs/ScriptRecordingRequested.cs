/*
 * Event data carrying a test name and a test URL.
 */
using System;

namespace RalmeNex.Shared.CustomEventArgs
{
    public class ScriptRecordingRequested : EventArgs
    {
        public string TestName { get; set; }
        public string TestUrl { get; set; }
    }
}
