/*
 * Event data that carries the title and text of an error message.
 */
using System;


namespace RalmeNex.CustomEventArgs
{
    public class ErrorMessageEventArgs : EventArgs
    {
        public string ErrorTitle { get; set; }
        public string ErrorText { get; set; }
    }
}
