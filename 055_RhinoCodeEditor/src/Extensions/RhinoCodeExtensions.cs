/*
 * Conversion and formatting helpers between Rhino.Runtime.Code types and the Eto and
 * System.Drawing types the editor draws with. They cover language display names, time-span
 * formatting and summing, and font, color and bitmap conversions in both directions. Bitmap
 * conversions differ by path: Eto bitmaps travel as PNG bytes, while System.Drawing bitmaps travel
 * as raw 32bpp pixel rows. SVG resources are rendered to Eto bitmaps for the current appearance.
 */
using Eto.Drawing;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;

namespace RhinoCodeEditor.Extensions
{
    public static class RhinoCodeExtensions
    {
        public static string GetNameWithMajor(this ILanguage lang) => lang.Id.GetNameWithMajor();
        public static string GetNameWithMajor(this LanguageIdentity langId)
        {
            var builder = new StringBuilder();
            builder.Append(langId.Name);
            builder.Append(' ');
            builder.Append(langId.Version.Major);
            // Only a major version of 0 adds the minor, so version 3.9 gives "Name 3" and 0.5
            // gives "Name 0.5".
            if (langId.Version.Major == 0)
            {
                builder.Append('.');
                builder.Append(langId.Version.Minor);
            }
            return builder.ToString();
        }
        public static string GetNameWithMajorMinor(this LanguageIdentity langId)
        {
            var builder = new StringBuilder();
            builder.Append(langId.Name);
            builder.Append(' ');
            builder.Append(langId.Version.Major);
            builder.Append('.');
            builder.Append(langId.Version.Minor);
            return builder.ToString();
        }
        public static string GetNameWithVersion(this ILanguage lang) => lang.Id.GetNameWithVersion();
        public static string GetNameWithVersion(this LanguageIdentity langId) => $"{langId.Name} {langId.Version.ToString()}";

        /// <summary>
        /// The value kept inside min and max (min when max is below min).
        /// </summary>
        public static int Clamp(this int value, int min, int max) => Math.Max(min, Math.Min(max, value));

        public static string Format(this TimeSpan timeSpan)
        {
            // Positive spans use hours, minutes, seconds and milliseconds; the hh component drops
            // whole days, so 1 day 2 hours shows as 02:00:00.000. Zero and negative spans use the
            // default format, which keeps the sign and days.
            return timeSpan.TotalSeconds > 0
                ? timeSpan.ToString(@"hh\:mm\:ss\.fff")
                : timeSpan.ToString();
        }

        public static TimeSpan Sum(this IEnumerable<TimeSpan> timeSpans)
        {
            // An empty sequence gives TimeSpan.Zero, and a total beyond TimeSpan's range throws
            // OverflowException.
            var ts = TimeSpan.Zero;
            foreach (var timeSpan in timeSpans)
                ts += timeSpan;
            return ts;
        }

        public static Eto.Drawing.Font ToEtoFont(this Rhino.Runtime.Code.Display.Font font)
        {
            if (font.IsStyled)
            {
                // The style must match a typeface name exactly. If none matches, the code falls
                // through and the style is dropped, keeping only family and size.
                foreach (var typeface in new Eto.Drawing.FontFamily(font.Family).Typefaces)
                {
                    if (typeface.Name == font.Style)
                        return new Eto.Drawing.Font(typeface, font.Size);
                }
            }
            return new Eto.Drawing.Font(font.Family, font.Size);
        }
        public static Rhino.Runtime.Code.Display.Font ToDisplayFont(this Eto.Drawing.Font font)
        {
            var typeface = font.Typeface;
            // A null, empty or whitespace typeface name produces a display font without a style.
            if (!string.IsNullOrWhiteSpace(typeface?.Name))
                return new Rhino.Runtime.Code.Display.Font(font.FamilyName, font.Size, typeface.Name);
            return new Rhino.Runtime.Code.Display.Font(font.FamilyName, font.Size);
        }

        public static Eto.Drawing.Color ToEtoColor(this Rhino.Runtime.Code.Display.Color color)
        {
            // Eto's FromArgb takes red, green, blue, then alpha, despite the name.
            return Eto.Drawing.Color.FromArgb((int)color.Red, (int)color.Green, (int)color.Blue, (int)color.Alpha);
        }

        public static Rhino.Runtime.Code.Display.Color ToDisplayColor(this Eto.Drawing.Color color)
        {
            // The display color constructor takes alpha first. Convert.ToByte throws for a channel
            // outside 0–255.
            return new Rhino.Runtime.Code.Display.Color(Convert.ToByte(color.Ab), Convert.ToByte(color.Rb), Convert.ToByte(color.Gb), Convert.ToByte(color.Bb));
        }

        public static Eto.Drawing.Bitmap ToEtoBitmap(this Rhino.Runtime.Code.Display.Bitmap bitmap)
        {
            // The bytes are handed to the Eto constructor that decodes encoded image data, such as
            // the PNG produced by ToDisplayBitmap.
            return new Eto.Drawing.Bitmap(bitmap.Bytes);
        }

        public static System.Drawing.Bitmap ToSDBitmap(this Rhino.Runtime.Code.Display.Bitmap bitmap)
        {
            var sdBitmap = new System.Drawing.Bitmap(bitmap.Width, bitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            var bmd = sdBitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, sdBitmap.PixelFormat);
            // Here the bytes are copied as raw premultiplied 32bpp pixel rows into the locked
            // buffer, not decoded as an image file.
            System.Runtime.InteropServices.Marshal.Copy(bitmap.Bytes, 0, bmd.Scan0, bitmap.Bytes.Length);
            sdBitmap.UnlockBits(bmd);
            return sdBitmap;
        }

        public static Rhino.Runtime.Code.Display.Bitmap ToDisplayBitmap(this Eto.Drawing.Bitmap bitmap)
        {
            return new Rhino.Runtime.Code.Display.Bitmap(
                bitmap.ToByteArray(Eto.Drawing.ImageFormat.Png),
                bitmap.Width);
        }

        public static Rhino.Runtime.Code.Display.Bitmap ToDisplayBitmap(this System.Drawing.Bitmap bitmap)
        {
            if (bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb ||
                bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
            {
                var data = bitmap.LockBits(
                    new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadOnly,
                    bitmap.PixelFormat);
                // Stride is the byte length of one row, so a 10 by 5 image at 4 bytes per pixel
                // copies 200 bytes. Any other pixel format yields Bitmap.Empty.
                var bufferSize = data.Stride * bitmap.Height;
                var bytes = new byte[bufferSize];
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0, bytes, 0, bufferSize);
                bitmap.UnlockBits(data);
                return new Rhino.Runtime.Code.Display.Bitmap(bytes, bitmap.Width);
            }
            return Rhino.Runtime.Code.Display.Bitmap.Empty;
        }

        public static Eto.Drawing.Bitmap ToEtoBitmap(this Svg svg, Eto.Drawing.Size size, Appearance appearance)
        {
            // Missing SVG data produces a fresh bitmap of the requested size instead of a rendered
            // one.
            if (string.IsNullOrEmpty(svg.SvgData))
                return new Eto.Drawing.Bitmap(size, Eto.Drawing.PixelFormat.Format32bppRgba);

            // The dark flag passed to the renderer is true only for Appearance.Dark.
            return ImageResources.CreateEtoBitmap(
                svg.SvgData,
                size.Width,
                size.Height,
                appearance == Appearance.Dark);
        }
    }
}
