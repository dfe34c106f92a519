/*
 * Event data pairing a test case with a browser given as text.
 */
using System;
using RalmeNex.Shared.Models;

namespace RalmeNex.Shared.CustomEventArgs
{
    public class TestCaseEventArgs : EventArgs
    {
        public TestCase TestCase { get; set; }

        public string Browser { get; set; }
    }
}
