/*
 * Renders gradients to Eto graphics and bitmaps. Draw keeps a 1000 by 1 texture of the apparent
 * domain, made by CreateTextureCache. It stretches that texture over the part of the rectangle the
 * texture covers and fills the rest with the two end colours. ToBitmap locks a bitmap, and Blit
 * hands the clipped columns to a parallel process that evaluates ColourAt once per column and
 * writes the result down every row. Reversed limits are drawn by mirroring the transform.
 */
using System;
using System.Threading;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;

namespace Grasshopper2.Types.Colour
{
    partial class Gradient
    {
        /// <summary>
        /// Built on the first Draw call that needs it and reused by every later call.
        /// </summary>
        private GradientTexture _texture;

        /// <summary>
        /// Gets the colour at the given parameter, or transparent if the gradient is undefined there.
        /// </summary>
        /// <param name="parameter">Parameter to evaluate.</param>
        public Color ColourAt(double parameter)
        {
            // A NaN parameter skips the mapping and gives transparent, and so does a null colour
            // from the subclass.
            if (double.IsNaN(parameter))
            {
                return Colors.Transparent;
            }

            Colour colour = ColourAtInternal(Mapping.Map(parameter));
            if (colour is null)
            {
                return Colors.Transparent;
            }

            return colour.ToEto();
        }

        /// <summary>
        /// Draws the gradient over its apparent domain into a rectangle.
        /// </summary>
        public void Draw(Graphics graphics, RectangleF rectangle)
        {
            (double lower, double upper) = ApparentDomain;
            Draw(graphics, rectangle, lower, upper);
        }

        /// <summary>
        /// Draws the gradient into a rectangle, with the rectangle spanning the given limits.
        /// </summary>
        public virtual void Draw(Graphics graphics, RectangleF rectangle, double lower, double upper)
        {
            // The texture runs from low to high, so reversed limits draw it mirrored about the
            // rectangle's middle, keeping lower at the left.
            if (upper < lower)
            {
                graphics.SaveTransform();
                // Translating by Left + Right and scaling x by -1 maps each x to Left + Right - x,
                // so with Left 10 and Right 110 the point 10 lands on 110. The recursive call then
                // draws with the limits in order.
                graphics.TranslateTransform(rectangle.Left + rectangle.Right, 0);
                graphics.ScaleTransform(-1, 1);
                Draw(graphics, rectangle, upper, lower);
                graphics.RestoreTransform();
                return;
            }

            GradientTexture texture = _texture;
            if (texture == null)
            {
                texture = CreateTextureCache();
                _texture = texture;
            }

            // These are the positions of the texture's ends inside the rectangle. For example,
            // with texture limits 0..10, drawing limits -10..10, X 0 and Width 200, x0 is 100 and
            // x1 is 200.
            double x0 = (texture.LowerParameter - lower) / (upper - lower);
            double x1 = (texture.UpperParameter - lower) / (upper - lower);
            x0 = rectangle.X + x0 * rectangle.Width;
            x1 = rectangle.X + x1 * rectangle.Width;

            if (x0 > rectangle.Left)
            {
                // The area left of the texture takes the lower end colour, and it reaches one
                // pixel past x0 so no gap shows where it meets the image.
                RectangleF before = RectangleF.FromSides(rectangle.Left, rectangle.Top, Math.Min(rectangle.Right, (float)(x0 + 1.0)), rectangle.Bottom);
                graphics.FillRectangle(texture.LowerColour, before);
            }

            if (x1 < rectangle.Right)
            {
                // Likewise, the area right of the texture starts one pixel before x1 and takes the
                // upper end colour.
                RectangleF after = RectangleF.FromSides(Math.Max(rectangle.Left, (float)(x1 - 1.0)), rectangle.Top, rectangle.Right, rectangle.Bottom);
                graphics.FillRectangle(texture.UpperColour, after);
            }

            // The image is drawn only when it spans at least one pixel and overlaps the rectangle.
            // Clipping is turned on only when the image sticks out past either side, and it is
            // reset afterwards.
            if (x1 - x0 >= 1.0 && x0 < rectangle.Right && x1 > rectangle.Left)
            {
                bool clip = x0 < rectangle.Left || x1 > rectangle.Right;
                if (clip)
                {
                    graphics.SetClip(rectangle);
                }

                ImageInterpolation interpolation = graphics.ImageInterpolation;
                // Interpolation is lowered while the strip is stretched, then restored so the
                // caller's setting survives.
                graphics.ImageInterpolation = ImageInterpolation.Low;
                graphics.DrawImage(texture.Texture, RectangleF.FromSides((float)x0, rectangle.Top, (float)x1, rectangle.Bottom));
                graphics.ImageInterpolation = interpolation;

                if (clip)
                {
                    graphics.ResetClip();
                }
            }
        }

        /// <summary>
        /// Creates the cached texture used for drawing.
        /// </summary>
        protected virtual GradientTexture CreateTextureCache()
        {
            (double lower, double upper) = ApparentDomain;
            // Sorted so the texture always runs from low to high, which Draw relies on when
            // placing it and choosing the end colours.
            Maths.Sort(ref lower, ref upper);
            Color c0 = ColourAt(lower);
            Color c1 = ColourAt(upper);
            Bitmap bitmap = ToBitmap(1000, 1, lower, upper);
            return new GradientTexture(lower, upper, c0, c1, bitmap);
        }

        /// <summary>
        /// Renders the gradient over its apparent domain to a bitmap.
        /// </summary>
        public Bitmap ToBitmap(int width, int height)
        {
            return ToBitmap(width, height, ApparentDomain.Item1, ApparentDomain.Item2);
        }

        /// <summary>
        /// Renders the gradient between the given limits to a bitmap.
        /// </summary>
        public Bitmap ToBitmap(int width, int height, double lower, double upper)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("Width and height must be larger than zero.");
            }

            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppRgba);
            // Pixels are written while the bitmap is locked, and the using block releases the lock
            // before the bitmap is returned.
            using (BitmapData data = bitmap.Lock())
            {
                Blit(data, new Rectangle(0, 0, width, height), lower, upper);
            }
            return bitmap;
        }

        private void Blit(BitmapData data, Rectangle boundary, double parameter0, double parameter1)
        {
            int left = Math.Max(0, boundary.Left);
            int top = Math.Max(0, boundary.Top);
            int right = Math.Min(data.Image.Width, boundary.Right);
            int bottom = Math.Min(data.Image.Height, boundary.Bottom);
            if (left >= right || top >= bottom)
            {
                return;
            }

            // The region keeps the unclipped horizontal extent, so parameters are spread over the
            // full boundary width even when only the clipped columns are processed.
            Rectangle region = Rectangle.FromSides(boundary.Left, top, boundary.Right, bottom);
            BlitGradientProcess process = new BlitGradientProcess(this, data, region, parameter0, parameter1);
            process.Perform(left.ArrayTo(right));
        }

        private class BlitGradientProcess : ParallelProcess<bool, int>
        {
            readonly Gradient _gradient;
            readonly BitmapData _data;
            readonly Rectangle _rec;
            readonly double _t0;
            readonly double _t1;

            public BlitGradientProcess(Gradient gradient, BitmapData data, Rectangle rec, double t0, double t1)
            {
                _gradient = gradient;
                _data = data;
                _rec = rec;
                _t0 = t0;
                _t1 = t1;
            }

            protected override bool Process(int x, CancellationToken token)
            {
                // Column x maps to t0 + (x - Left) / Width * (t1 - t0). With Left 0, Width 1000
                // and limits 0..1, column 0 gets 0 and column 999 gets 0.999. The colour is
                // computed once and then copied down every row.
                double t = ((double)x - _rec.Left) / _rec.Width;
                t = _t0 + t * (_t1 - _t0);
                Color c = _gradient.ColourAt(t);

                for (int y = _rec.Top; y < _rec.Bottom; y++)
                {
                    _data.SetPixel(x, y, c);
                }

                return true;
            }
        }

        protected sealed class GradientTexture
        {
            public readonly Bitmap Texture;
            public readonly double LowerParameter;
            public readonly double UpperParameter;
            public readonly Color LowerColour;
            public readonly Color UpperColour;

            public GradientTexture(double t0, double t1, Color c0, Color c1, Bitmap texture)
            {
                Texture = texture ?? throw new ArgumentNullException(nameof(texture));
                LowerParameter = t0;
                UpperParameter = t1;
                LowerColour = c0;
                UpperColour = c1;

                // Non-finite limits make construction throw, because Draw divides by these limits
                // when placing the texture.
                if (double.IsNaN(t0) || double.IsInfinity(t0) || double.IsNaN(t1) || double.IsInfinity(t1))
                {
                    throw new ArgumentException("Limits must be valid numbers.");
                }
            }
        }
    }
}
