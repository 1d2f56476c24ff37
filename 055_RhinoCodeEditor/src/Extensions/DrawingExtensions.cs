/*
 * Extension helpers for Eto drawing types used by the editor UI. The color methods compute WCAG
 * relative luminance and contrast ratios and shift HSL lightness according to the light or dark
 * appearance. The layout methods place a size inside a rectangle, and the font methods derive a
 * variant or a baseline offset. The icon methods rebuild each frame pixel by pixel into a new
 * 32bpp RGBA bitmap, keeping the frame's scale. ToSD converts an Eto bitmap, or an icon's scale-1
 * frame, into a System.Drawing bitmap by round-tripping it through an in-memory TIFF.
 */
using Rhino.Runtime.Code.Display;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace RhinoCodeEditor.Extensions
{
    public static class DrawingExtensions
    {
        public static double ComputeLuminance(this Eto.Drawing.Color color)
        {
            // Converts an 8-bit sRGB channel to linear light. Values up to 0.03928 (about 10/255)
            // use the straight segment and larger ones use the 2.4 power curve, so 255 maps to 1.0
            // and 0 maps to 0.
            static double GetRGB(int value)
            {
                var x = value / 255d;
                return x <= 0.03928
                    ? x / 12.92
                    : Math.Pow((x + 0.055) / 1.055, 2.4);
            }
            // The weights add up to 1, so the result runs from 0 for black to 1 for white. Green
            // dominates because of its 0.7152 weight.
            return 0.2126 * GetRGB(color.Rb) + 0.7152 * GetRGB(color.Gb) + 0.0722 * GetRGB(color.Bb);
        }

        public static double ComputeContrast(this Eto.Drawing.Color color, Eto.Drawing.Color other)
        {
            var lum1 = color.ComputeLuminance();
            var lum2 = other.ComputeLuminance();
            // The result does not depend on argument order and runs from 1 to 21. For black
            // against white it is (1 + 0.05) / (0 + 0.05) = 21, and for identical colors it is 1.
            return (Math.Max(lum1, lum2) + 0.05) / (Math.Min(lum1, lum2) + 0.05);
        }

        public static Eto.Drawing.Color AdjustByTheme(this Eto.Drawing.Color color, Appearance appearance, float adjustment)
        {
            var hsl = color.ToHSL();
            // Dark appearance divides the lightness by the adjustment, and light appearance
            // multiplies by it. With L = 0.5 and an adjustment of 0.8, light gives 0.4 and dark
            // gives 0.625. The returned HSL value is converted back to a Color on return.
            hsl.L = appearance == Appearance.Dark
                ? hsl.L * (1f / adjustment)
                : hsl.L * adjustment;
            return hsl;
        }

        /// <summary>
        /// With enhanced set, small text needs 7 and other text 4.5; otherwise 4.5 and 3. Both
        /// thresholds are inclusive.
        /// </summary>
        public static bool PassesWCAGContrast(this Eto.Drawing.Color color, Eto.Drawing.Color other, bool smallText = true, bool enhanced = true)
        {
            var reqSmallText = enhanced ? 7 : 4.5;
            var reqText = enhanced ? 4.5 : 3;
            // A ratio of 5 passes small text only when enhanced is false (threshold 4.5). It
            // passes other text in both modes (threshold 4.5 or 3).
            var ratio = color.ComputeContrast(other);
            return smallText
                ? ratio >= reqSmallText
                : ratio >= reqText;
        }

        /// <summary>
        /// Keeps the color's float RGB channels and replaces only the alpha.
        /// </summary>
        public static Eto.Drawing.Color WithAlpha(this Eto.Drawing.Color color, float alpha) => new(color.R, color.G, color.B, alpha);
        public static Eto.Drawing.Font WithSize(this Eto.Drawing.Font font, float size) => new(font.FamilyName, size, font.FontStyle, font.FontDecoration);
        public static Eto.Drawing.Font WithStyle(this Eto.Drawing.Font font, Eto.Drawing.FontStyle style) => new(font.FamilyName, font.Size, style, font.FontDecoration);

        /// <summary>
        /// Returns the top-left point at which centerRect's size sits centered in rect; only
        /// centerRect's size is used. With rect.X = 10, Width = 100 and a width of 40, X is 10 + 30
        /// = 40. A larger inner size gives a point before rect's origin.
        /// </summary>
        public static Eto.Drawing.PointF AtCenter(this Eto.Drawing.RectangleF rect, Eto.Drawing.RectangleF centerRect)
        {
            return new Eto.Drawing.PointF(
                rect.X + (rect.Width - centerRect.Width) / 2,
                rect.Y + (rect.Height - centerRect.Height) / 2);
        }
        public static Eto.Drawing.PointF AtCenter(this Eto.Drawing.RectangleF rect, Eto.Drawing.SizeF size)
        {
            return new Eto.Drawing.PointF(
                rect.X + (rect.Width - size.Width) / 2,
                rect.Y + (rect.Height - size.Height) / 2);
        }
        /// <summary>
        /// Keeps rect's left edge and picks Y from the alignment. Any value other than Top or
        /// Bottom falls into the centered case.
        /// </summary>
        public static Eto.Drawing.PointF AtLeft(this Eto.Drawing.RectangleF rect, Eto.Drawing.SizeF size, Eto.Forms.VerticalAlignment vertical = Eto.Forms.VerticalAlignment.Center)
        {
            return vertical switch
            {
                Eto.Forms.VerticalAlignment.Top => rect.TopLeft,
                Eto.Forms.VerticalAlignment.Bottom => new Eto.Drawing.PointF(rect.X, rect.BottomLeft.Y - size.Height),
                Eto.Forms.VerticalAlignment.Center or _ => new Eto.Drawing.PointF(rect.X, rect.Y + (rect.Height - size.Height) / 2)
            };
        }
        /// <summary>
        /// Places the size flush with rect's right edge, so X is the right corner minus the width.
        /// Y follows the same alignment rules as AtLeft.
        /// </summary>
        public static Eto.Drawing.PointF AtRight(this Eto.Drawing.RectangleF rect, Eto.Drawing.SizeF size, Eto.Forms.VerticalAlignment vertical = Eto.Forms.VerticalAlignment.Center)
        {
            return vertical switch
            {
                Eto.Forms.VerticalAlignment.Top => new Eto.Drawing.PointF(rect.TopRight.X - size.Width, rect.TopRight.Y),
                Eto.Forms.VerticalAlignment.Bottom => new Eto.Drawing.PointF(rect.TopRight.X - size.Width, rect.BottomRight.Y - size.Height),
                Eto.Forms.VerticalAlignment.Center or _ => new Eto.Drawing.PointF(rect.TopRight.X - size.Width, rect.Y + (rect.Height - size.Height) / 2)
            };
        }

        /// <summary>
        /// The integer overloads halve in float and then truncate toward zero. An odd difference of
        /// 5 adds 2, and a difference of -5 adds -2.
        /// </summary>
        public static Eto.Drawing.Point AtCenter(this Eto.Drawing.Rectangle rect, Eto.Drawing.Rectangle centerRect)
        {
            return new Eto.Drawing.Point(
                (int)(rect.X + (rect.Width - centerRect.Width) / 2f),
                (int)(rect.Y + (rect.Height - centerRect.Height) / 2f));
        }
        public static Eto.Drawing.Point AtCenter(this Eto.Drawing.Rectangle rect, Eto.Drawing.Size size)
        {
            return new Eto.Drawing.Point(
                (int)(rect.X + (rect.Width - size.Width) / 2f),
                (int)(rect.Y + (rect.Height - size.Height) / 2f));
        }
        public static Eto.Drawing.Point AtLeft(this Eto.Drawing.Rectangle rect, Eto.Drawing.Size size, Eto.Forms.VerticalAlignment vertical = Eto.Forms.VerticalAlignment.Center)
        {
            return vertical switch
            {
                Eto.Forms.VerticalAlignment.Top => rect.TopLeft,
                Eto.Forms.VerticalAlignment.Bottom => new Eto.Drawing.Point(rect.X, rect.BottomLeft.Y - size.Height),
                Eto.Forms.VerticalAlignment.Center or _ => new Eto.Drawing.Point(rect.X, (int)(rect.Y + (rect.Height - size.Height) / 2f))
            };
        }
        public static Eto.Drawing.Point AtRight(this Eto.Drawing.Rectangle rect, Eto.Drawing.Size size, Eto.Forms.VerticalAlignment vertical = Eto.Forms.VerticalAlignment.Center)
        {
            return vertical switch
            {
                Eto.Forms.VerticalAlignment.Top => new Eto.Drawing.Point(rect.TopRight.X - size.Width, rect.TopRight.Y),
                Eto.Forms.VerticalAlignment.Bottom => new Eto.Drawing.Point(rect.TopRight.X - size.Width, rect.BottomRight.Y - size.Height),
                Eto.Forms.VerticalAlignment.Center or _ => new Eto.Drawing.Point(rect.TopRight.X - size.Width, (int)(rect.Y + (rect.Height - size.Height) / 2f))
            };
        }

        /// <summary>
        /// The origin moves up and left by size, but width and height grow by the same amount only
        /// once, so the right and bottom edges stay put. For example, (10,10,20,20) expanded by
        /// (2,2) becomes (8,8,22,22), and its right edge is still 30.
        /// </summary>
        public static Eto.Drawing.Rectangle Expand(this Eto.Drawing.Rectangle rectangle, Eto.Drawing.Size size)
        {
            return new Eto.Drawing.Rectangle(
                rectangle.X - size.Width,
                rectangle.Y - size.Height,
                rectangle.Width + size.Width,
                rectangle.Height + size.Height);
        }

        public static float AlignTo(this Eto.Drawing.Font font, Eto.Drawing.Font other)
        {
            // Gives the vertical offset to add to text drawn in this font so its baseline lines up
            // with other's. A baseline of 10 against 12 gives +2.
            return other.Baseline - font.Baseline;
        }

        public static Eto.Drawing.Icon DimIcon(this Eto.Drawing.Icon icon)
        {
            if (icon is null) return null;

            // Each source frame's bitmap stays locked until the end of its loop pass.
            var frames = new List<Eto.Drawing.IconFrame>();
            foreach (var frame in icon.Frames)
            {
                var size = frame.PixelSize;
                using var data = frame.Bitmap.Lock();
                var bitmap = new Eto.Drawing.Bitmap(size, Eto.Drawing.PixelFormat.Format32bppRgba);
                using (var dataBitmap = bitmap.Lock())
                {
                    for (int x = 0; x < size.Width; x++)
                    {
                        for (int y = 0; y < size.Height; y++)
                        {
                            var pixel = data.GetPixel(x, y);
                            // Integer division cuts the alpha byte to a third, so 255 becomes 85
                            // and 2 becomes 0; the color channels are copied unchanged.
                            pixel.Ab /= 3;
                            dataBitmap.SetPixel(x, y, pixel);
                        }
                    }
                }
                // The destination lock is disposed by the block above before the bitmap is handed
                // to the new frame.
                frames.Add(new(frame.Scale, bitmap));
            }
            return new Eto.Drawing.Icon(frames);
        }

        public static Eto.Drawing.Icon FillIcon(this Eto.Drawing.Icon icon, Eto.Drawing.Color fill)
        {
            if (icon is null) return null;

            var frames = new List<Eto.Drawing.IconFrame>();
            foreach (var frame in icon.Frames)
            {
                var size = frame.PixelSize;
                using var data = frame.Bitmap.Lock();
                var bitmap = new Eto.Drawing.Bitmap(size, Eto.Drawing.PixelFormat.Format32bppRgba);
                using (var dataBitmap = bitmap.Lock())
                {
                    for (int x = 0; x < size.Width; x++)
                    {
                        for (int y = 0; y < size.Height; y++)
                        {
                            var pixel = data.GetPixel(x, y);
                            // Each output pixel is Color.Blend of the fill color with the source
                            // pixel, placed at the same coordinates.
                            dataBitmap.SetPixel(x, y, Eto.Drawing.Color.Blend(fill, pixel));
                        }
                    }
                }
                frames.Add(new(frame.Scale, bitmap));
            }
            return new Eto.Drawing.Icon(frames);
        }

        public static Eto.Drawing.Icon CenterIconToSize(this Eto.Drawing.Icon icon, Eto.Drawing.Size size)
        {
            if (icon is null) return null;

            // An icon that is already at least the target size in both dimensions is returned as
            // is, not copied.
            if (icon.Width >= size.Width && icon.Height >= size.Height)
                return icon;

            var frames = new List<Eto.Drawing.IconFrame>();
            foreach (var frame in icon.Frames)
            {
                var pixelSize = frame.PixelSize;
                // The padding is computed per side in pixels, from the logical size difference
                // times the frame scale truncated to an int. For a 16x16 icon, a 24x24 target and
                // scale 2, that is 8 per side, so the 32-pixel frame grows to 48. An odd
                // difference loses a pixel: 16 to 25 at scale 1 gives 4 per side, for 24.
                var padding = new Eto.Drawing.Padding(
                    (size.Width - icon.Width) * ((int)frame.Scale) / 2,
                    (size.Height - icon.Height) * ((int)frame.Scale) / 2);

                var bitmap = new Eto.Drawing.Bitmap(
                    new Eto.Drawing.Size(frame.PixelSize.Width + padding.Horizontal, frame.PixelSize.Height + padding.Vertical),
                    Eto.Drawing.PixelFormat.Format32bppRgba);
                using var data = frame.Bitmap.Lock();
                using var dataBitmap = bitmap.Lock();
                
                for (int x = 0; x < pixelSize.Width; x++)
                {
                    for (int y = 0; y < pixelSize.Height; y++)
                    {
                        var pixel = data.GetPixel(x, y);
                        // Pixels outside the copied area are left as the new bitmap's initial
                        // content.
                        dataBitmap.SetPixel(x + padding.Left, y + padding.Top, pixel);
                    }
                }
                frames.Add(new(frame.Scale, bitmap));
            }
            return new Eto.Drawing.Icon(frames);
        }

        public static System.Drawing.Bitmap ToSD(this Eto.Drawing.Image image)
        {
            if (image is null)
                return null;

            if (image is Eto.Drawing.Icon icon)
                image = icon.GetFrame(1f)?.Bitmap;

            if (image is not Eto.Drawing.Bitmap etoBitmap)
                return null;

            var ms = new System.IO.MemoryStream();
            etoBitmap.Save(ms, Eto.Drawing.ImageFormat.Tiff);
            // The stream is rewound so the decoder reads from the start. It is not disposed,
            // because a System.Drawing.Bitmap built from a stream needs the stream for its
            // lifetime.
            ms.Position = 0;
            return new System.Drawing.Bitmap(ms);
        }
    }
}
