/*
 * Event data holding a test step together with an updated step.
 */
using RalmeNex.Shared.Models;
using System;

namespace RalmeNex.Shared.CustomEventArgs
{
    public class TestStepEventArgs : EventArgs
    {
        public TestStep Step { get; set; }

        public TestStep UpdatedStep { get; set; }
    }
}
