/*
 * Carries one screenshot's raw image bytes with a point and a number.
 */
using Eto.Drawing;

namespace RalmeNex.API.Models
{
    public class ScreenshotWrapper
    {
        public Point Point  { get; set; }
        public int Number  { get; set; }
        public byte[] ImageData  { get; set; }
    }
}
