/*
 * Event data that carries the SeleniumSettings the user saved in the Selenium view.
 */
using System;
using RalmeNex.Shared.Models;

namespace RalmeNex.CustomEventArgs
{
    public class SeleniumSettingsEventArgs : EventArgs
    {
        public SeleniumSettings Settings { get; set; }
    }
}
