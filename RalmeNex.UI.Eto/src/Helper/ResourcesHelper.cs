/*
 * Turns a base resource name into an embedded image. It tries the .png resource first and the .jpg
 * one only when that attempt throws ArgumentException; an exception from the .jpg attempt reaches
 * the caller.
 */
using RalmeNex.Resources;
using Eto.Drawing;
using System;
using System.Reflection;

namespace RalmeNex.UI.Eto.Helper
{
    /// <summary>
    /// Loads images embedded in the assembly that contains Images, under the prefix
    /// RalmeNex.Resources.Resources.
    /// </summary>
    public static class ResourcesHelper
    {
        public static global::Eto.Drawing.Image GetPngFromResourceFile(string resourceName)
        {
            try
            {
                return Bitmap.FromResource("RalmeNex.Resources.Resources." + resourceName + ".png", Assembly.GetAssembly(typeof(Images)));
            }
            catch (ArgumentException)
            {
                // For the name "Logo" the fallback resource name is
                // RalmeNex.Resources.Resources.Logo.jpg.
                return Bitmap.FromResource("RalmeNex.Resources.Resources." + resourceName + ".jpg", Assembly.GetAssembly(typeof(Images)));
            }
        }
    }
}
