/*
 * Event data whose only value is true when the new orientation is landscape.
 */
using System;


namespace RalmeNex.CustomEventArgs
{
    public class OrientationChangedEventArgs : EventArgs
    {
        public bool IsLandscape { get; set; }
    }
}
