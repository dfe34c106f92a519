/*
 * Event data that carries the file name for a PDF creation request.
 */
using System;


namespace RalmeNex.CustomEventArgs
{
    public class PDFEventArgs : EventArgs
    {
        public String FileName { get; set; }
    }
}
