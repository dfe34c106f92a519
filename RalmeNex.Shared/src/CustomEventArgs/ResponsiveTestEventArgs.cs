/*
 * Event data for starting a responsive test: the URL and the list of ResponsiveTestBrowser
 * entries.
 */
using RalmeNex.Shared.Models;
using System;
using System.Collections.Generic;

namespace RalmeNex.CustomEventArgs
{
    public class ResponsiveTestEventArgs : EventArgs
    {
        public string URL { get; set; }

        public List<ResponsiveTestBrowser> Browsers { get; set; }
    }
}
