/*
 * Event data that carries one CustomDevice when a device is added or removed.
 */
using RalmeNex.Shared.Models;
using System;


namespace RalmeNex.CustomEventArgs
{
    public class DeviceEventArgs : EventArgs
    {
        public CustomDevice Device { get; set; }
    }
}
