/*
 * Reads the screen colour at a point by capturing a small, odd-sized block of screen pixels
 * centred on it. The result is either the centre pixel or an average over a circular mask of
 * pixels. The capture and the colour are cached against the last location, so repeated calls with
 * the same point reuse them without capturing again.
 */
using Eto.Drawing;
using Grasshopper2.Imaging.Shaders;
using Grasshopper2.Diagnostics;
using MathNet.Numerics;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.UI.ColourPicker
{
    public sealed class ScreenSampler
    {
        Color _lastColor;
        PointF _lastPoint;
        Bitmap _lastBitmap;

        public ScreenSampler()
          : this(new Size(1, 1))
        {
        }

        public ScreenSampler(Size size)
        {
            if (size.Width <= 0 || size.Height <= 0)
                throw new System.ArgumentException("Size must be strictly positive in both directions.");

            // Odd dimensions guarantee a single centre pixel at (size - 1) / 2.
            if (Euclid.IsEven(size.Width) || Euclid.IsEven(size.Height))
                throw new System.ArgumentException("Size dimensions must be odd.");

            Size = size;
            // NaN coordinates never equal a real location, so the first Sample always captures.
            _lastPoint = new PointF(float.NaN, float.NaN);
        }

        public Size Size { get; }

        /// <summary>
        /// Averaging radius in pixels, which Update clamps and writes back.
        /// </summary>
        public int Radius { get; set; }

        public Color Sample(PointF location)
        {
            return Sample(location, out var _);
        }

        public Color Sample(PointF location, out Bitmap bitmap)
        {
            Update(location);

            bitmap = _lastBitmap;
            return _lastColor;
        }

        void Update(PointF location)
        {
            if (location == _lastPoint)
            {
                EnsureBitmap();
                return;
            }

            _lastBitmap = null;
            _lastColor = Colors.HotPink;
            _lastPoint = location;

            EnsureBitmap();

            int midX = (_lastBitmap.Width - 1) / 2;
            int midY = (_lastBitmap.Height - 1) / 2;

            // The radius is limited to the capture's half-size and to 30. With the default 1x1
            // size, midX is 0, so sampling always uses a single pixel; with a 21x21 size, a Radius
            // of 15 becomes 10.
            var radius = Radius.Clip(0, Maths.Min(midX, midY, 30));
            Radius = radius;

            if (radius == 0)
            {
                _lastColor = _lastBitmap.GetPixel(midX, midY);
                return;
            }

            // Every pixel under the circular mask is added with equal weight, offset from the
            // centre pixel.
            var mask = CircleMask.Create(radius);
            var mix = new ColourMixture(true);

            foreach (var p in mask.Samples)
                mix.Add(_lastBitmap.GetPixel(midX + p.X, midY + p.Y), 1f);

            _lastColor = mix.Result;
        }

        /// <summary>
        /// Captures only when no bitmap is cached, using the screen under the point or, failing
        /// that, the primary screen.
        /// </summary>
        void EnsureBitmap()
        {
            if (_lastBitmap != null)
                return;

            var screen = global::Eto.Forms.Screen.FromPoint(_lastPoint);
            if (screen == null)
                screen = global::Eto.Forms.Screen.PrimaryScreen;

            if (screen == null)
                throw new LoggedException(nameof(ScreenSampler) + '.' + nameof(EnsureBitmap), "There is no primary Eto.Forms.Screen available.");

            int w = Size.Width;
            int h = Size.Height;
            // The block is centred on the truncated point, so width 5 at X 100.7 gives x = 100 - 2
            // = 98 and covers pixels 98 to 102.
            int x = (int)_lastPoint.X - w / 2;
            int y = (int)_lastPoint.Y - h / 2;

            var image = screen.GetImage(new RectangleF(x, y, w, h));

            // The captured image may be a Bitmap or an Icon, and for an Icon the frame at the
            // screen's logical pixel size is used.
            _lastBitmap = (image as Bitmap) ?? (image as global::Eto.Drawing.Icon)?.GetFrame(screen.LogicalPixelSize).Bitmap;
        }
    }
}
