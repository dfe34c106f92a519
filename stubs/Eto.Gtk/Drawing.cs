// Headless stand-in for Eto's Gtk platform: bitmaps and fonts, backed by System.Drawing (libgdiplus on Mono).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Eto.Drawing;
using SD = System.Drawing;
using SDI = System.Drawing.Imaging;

namespace Eto.GtkSharp.Drawing
{
    public class BitmapHandler : WidgetHandler<SD.Bitmap, Bitmap>, Bitmap.IHandler
    {
        public void Create(string fileName) { using (var stream = File.OpenRead(fileName)) Create(stream); }
        // Decoded into a bitmap of its own, so the file or stream is not held open.
        public void Create(Stream stream) { using (var image = SD.Image.FromStream(stream)) Control = new SD.Bitmap(image); }
        public void Create(int width, int height, PixelFormat pixelFormat) => Control = new SD.Bitmap(width, height, ToSD(pixelFormat));
        public void Create(int width, int height, Graphics graphics) => Control = new SD.Bitmap(width, height, SDI.PixelFormat.Format32bppArgb);

        public void Create(Image image, int width, int height, ImageInterpolation interpolation)
        {
            Control = new SD.Bitmap(width, height, SDI.PixelFormat.Format32bppArgb);
            using (var g = SD.Graphics.FromImage(Control))
            {
                g.InterpolationMode = interpolation == ImageInterpolation.None ? SD.Drawing2D.InterpolationMode.NearestNeighbor
                    : interpolation == ImageInterpolation.Low ? SD.Drawing2D.InterpolationMode.Low
                    : interpolation == ImageInterpolation.High ? SD.Drawing2D.InterpolationMode.HighQualityBicubic
                    : SD.Drawing2D.InterpolationMode.Default;
                g.DrawImage((SD.Image)image.ControlObject, 0, 0, width, height);
            }
        }

        public void Save(Stream stream, ImageFormat format) => Control.Save(stream, ToSD(format));
        public void Save(string fileName, ImageFormat format) => Control.Save(fileName, ToSD(format));

        public Bitmap Clone(Rectangle? rectangle)
        {
            var copy = rectangle is Rectangle r
                ? Control.Clone(new SD.Rectangle(r.X, r.Y, r.Width, r.Height), Control.PixelFormat)
                : new SD.Bitmap(Control);
            return new Bitmap(new BitmapHandler { Control = copy });
        }

        public Color GetPixel(int x, int y) => Color.FromArgb(Control.GetPixel(x, y).ToArgb());
        public Size Size => new Size(Control.Width, Control.Height);
        public BitmapData Lock() => new Data(Widget, Control.LockBits(new SD.Rectangle(0, 0, Control.Width, Control.Height), SDI.ImageLockMode.ReadWrite, SDI.PixelFormat.Format32bppArgb));
        public void Unlock(BitmapData bitmapData) => Control.UnlockBits((SDI.BitmapData)bitmapData.ControlObject);

        static SDI.PixelFormat ToSD(PixelFormat format) =>
            format == PixelFormat.Format24bppRgb ? SDI.PixelFormat.Format24bppRgb
            : format == PixelFormat.Format32bppRgb ? SDI.PixelFormat.Format32bppRgb
            : SDI.PixelFormat.Format32bppArgb;

        static SDI.ImageFormat ToSD(ImageFormat format) =>
            format == ImageFormat.Jpeg ? SDI.ImageFormat.Jpeg
            : format == ImageFormat.Bitmap ? SDI.ImageFormat.Bmp
            : format == ImageFormat.Tiff ? SDI.ImageFormat.Tiff
            : format == ImageFormat.Gif ? SDI.ImageFormat.Gif
            : SDI.ImageFormat.Png;

        /// <summary>32-bit ARGB pixels as locked by GDI+ (BGRA bytes, so one little-endian int is the ARGB value).</summary>
        class Data : BitmapData
        {
            public Data(Image image, SDI.BitmapData data) : base(image, data.Scan0, data.Stride, 32, data, false) { }
            public override int TranslateArgbToData(int argb) => argb;
            public override int TranslateDataToArgb(int bitmapData) => bitmapData;
            public override Color GetPixel(int x, int y) => Color.FromArgb(Marshal.ReadInt32(Data, y * ScanWidth + x * 4));
            public override void SetPixel(int x, int y, Color color) => Marshal.WriteInt32(Data, y * ScanWidth + x * 4, color.ToArgb());
        }
    }

    public class FontFamilyHandler : WidgetHandler<FontFamily>, FontFamily.IHandler
    {
        public void Create(string familyName) => Name = familyName;
        public void CreateFromFiles(IEnumerable<string> fileNames) => throw new NotSupportedException("Font files are not loaded by the headless platform");
        public void CreateFromStreams(IEnumerable<Stream> streams) => throw new NotSupportedException("Font streams are not loaded by the headless platform");
        public string Name { get; private set; }
        public string LocalizedName => Name;
        public IEnumerable<FontTypeface> Typefaces => new FontTypeface[0];
    }

    /// <summary>A System.Drawing font; the system font is the generic sans-serif family at 10pt.</summary>
    public class FontHandler : WidgetHandler<SD.Font, Font>, Font.IHandler
    {
        FontFamily family;

        public void Create(FontFamily family, float size, FontStyle style, FontDecoration decoration)
        {
            this.family = family;
            FontDecoration = decoration;
            var sdStyle = (style.HasFlag(FontStyle.Bold) ? SD.FontStyle.Bold : 0) | (style.HasFlag(FontStyle.Italic) ? SD.FontStyle.Italic : 0)
                | (decoration.HasFlag(FontDecoration.Underline) ? SD.FontStyle.Underline : 0) | (decoration.HasFlag(FontDecoration.Strikethrough) ? SD.FontStyle.Strikeout : 0);
            Control = new SD.Font(family.Name, size, sdStyle, SD.GraphicsUnit.Point);
        }

        public void Create(SystemFont systemFont, float? size, FontDecoration decoration) =>
            Create(new FontFamily(SD.FontFamily.GenericSansSerif.Name), size ?? 10f,
                systemFont == SystemFont.Bold || systemFont == SystemFont.TitleBar ? FontStyle.Bold : FontStyle.None, decoration);

        public void Create(FontTypeface typeface, float size, FontDecoration decoration) => Create(typeface.Family, size, typeface.FontStyle, decoration);

        public SizeF MeasureString(string text)
        {
            using (var bitmap = new SD.Bitmap(1, 1))
            using (var g = SD.Graphics.FromImage(bitmap))
            {
                var s = g.MeasureString(text, Control);
                return new SizeF(s.Width, s.Height);
            }
        }

        float Metric(Func<SD.FontFamily, SD.FontStyle, int> design) => Control.SizeInPoints * design(Control.FontFamily, Control.Style) / Control.FontFamily.GetEmHeight(Control.Style);
        public float Ascent => Metric((f, s) => f.GetCellAscent(s));
        public float Descent => Metric((f, s) => f.GetCellDescent(s));
        public float LineHeight => Metric((f, s) => f.GetLineSpacing(s));
        public float Leading => LineHeight - Ascent - Descent;
        public float Baseline => Ascent;
        public float XHeight
        {
            get
            {
                using (var path = new SD.Drawing2D.GraphicsPath())
                {
                    path.AddString("x", Control.FontFamily, (int)Control.Style, Control.SizeInPoints, SD.PointF.Empty, SD.StringFormat.GenericTypographic);
                    return path.GetBounds().Height;
                }
            }
        }
        public float UnderlinePosition => throw new NotSupportedException("Underline metrics are not available from System.Drawing");
        public float UnderlineThickness => throw new NotSupportedException("Underline metrics are not available from System.Drawing");
        public float Size => Control.SizeInPoints;
        public string FamilyName => family.Name;
        public FontStyle FontStyle => (Control.Bold ? FontStyle.Bold : FontStyle.None) | (Control.Italic ? FontStyle.Italic : FontStyle.None);
        public FontDecoration FontDecoration { get; private set; }
        public FontFamily Family => family;
        public FontTypeface Typeface => null;
    }
}
