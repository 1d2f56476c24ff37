/*
 * Presents the H*SP colour model as a ball whose point stores hue as a fraction of a full turn in
 * X, perceived luminance in Y, saturation in Z and alpha in W. ToPoint and ToColour convert
 * between that layout and Colour, and ToPoint keeps the current hue or saturation in the edge
 * cases it tests. The channel methods show hue in degrees, saturation as 0–1 and luminance as a
 * percentage. The texture is a shaded sphere built by HspSphereCache for the current Rotation.
 * Each pixel takes its hue from the direction around the rotated equator and its luminance from
 * the angle to the pole. One saturation value covers the whole image.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Imaging;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Icon;
using Rhino.Geometry;
using System;
using System.Threading;

namespace Grasshopper.UI.ColourPicker.Models
{
    public sealed class HspBall : AbstractColourBall
    {
        #region Constructor

        public HspBall(Colour colour)
          : base(_nomen, ColourToPointStatic(colour), colour, null)
        {
            // _cache is assigned by its field initializer, which runs before any constructor body,
            // so it exists here.
            _cache.AutoCancelRendering = true;
        }

        private static Point4d ColourToPointStatic(Colour colour)
        {
            colour = colour.WithSpace(Space.Hsp);
            // Note the swap: HSP channel 2 (perceived luminance) goes to Y and channel 1
            // (saturation) goes to Z. Hue 180° becomes X = 0.5, and alpha is not clipped.
            return new Point4d(colour[0] / 360.0, colour[2], colour[1], colour.Alpha);
        }

        public override void GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3)
        {
            // Channel 2 is saturation and channel 3 is luminance, the reverse of the point's Y and
            // Z order.
            channel1 = new UiNumber(1, (decimal)Coordinate.X * 360.0m, 0.0m, 360.0m);
            channel2 = new UiNumber(3, (decimal)Coordinate.Z, 0.0m, 1.0m);
            channel3 = new UiNumber(1, (decimal)Coordinate.Y * 100.0m, 0.0m, 100.0m);
        }
        public override void SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3)
        {
            double hue = (double)channel1.Value / 360.0;
            double sat = (double)channel2.Value;
            double lum = (double)channel3.Value / 100.0;

            // Hue goes through Maths.Wrap over [0,1] while saturation and luminance are clipped,
            // so a typed 370° starts out as 370/360 ≈ 1.028 before wrapping.
            hue = Maths.Wrap(hue, 0.0, 1.0);
            Maths.Clip(0.0, 1.0, ref sat, ref lum);

            // The point is built in the ball's layout (hue, luminance, saturation), not in channel
            // order.
            Point4d coordinate = new Point4d(hue, lum, sat, Coordinate.W);
            if (Coordinate != coordinate)
            {
                // Rotation is passed through unchanged, and nothing is reassigned when the
                // coordinate is the same.
                this.AssignSphereState(coordinate, this.ToColour(coordinate), this.Rotation);
            }
        }

        protected override Point4d ToPoint(Colour colour)
        {
            Point4d point = ColourToPointStatic(colour);

            // At luminance 0 or 1 the incoming hue and saturation are replaced by the current
            // ones, and at zero saturation only the hue is. So picking a grey keeps the ball's
            // previous hue instead of whatever hue the conversion reports.
            if ((point.Y <= 0.0) || (point.Y >= 1.0))
            {
                point.X = Coordinate.X;
                point.Z = Coordinate.Z;
            }
            else if (point.Z <= 0.0)
            {
                point.X = Coordinate.X;
            }

            return point;
        }
        protected override Colour ToColour(Point4d point)
        { return Colour.FromHsp(point.X * 360.0, point.Z, point.Y, (float)point.W); }

        #endregion Constructor

        #region Caching

        /// <summary>
        /// Low quality textures are 48 pixels and high quality ones 256, each with a 2-pixel frame.
        /// </summary>
        private readonly HspSphereCache _cache = new HspSphereCache(48, 256, 2);

        #endregion Caching

        #region Constants

        private static readonly Nomen _nomen = (Nomen)(
          "Colour.Models.H*SP//Chromatic Hue*, Saturation, and Perceived luminance model." + Environment.NewLine +
          Environment.NewLine +
          "The luminance axis of the `H*SP` colour space is based on the `YCbCr(γ)` equations, yielding a luminance metric which closely tracks human perception. That is, changing the hue of a colour should not affect the perceived brightness of that colour." + Environment.NewLine +
          Environment.NewLine +
          "The H*SP space also relies on a slightly modified hue angle mapping (hence the asterisk) to widen otherwise very narrow hue categories such as yellow."
        );
        private static readonly IIcon _icon = StandardIcons.ColourModelHsp();

        #endregion Constants

        #region Properties

        public override string Format
        { get { return $"h*sp: {(360.0 * Coordinate.X):0}°, {Coordinate.Z:0.00}, {(100.0 * Coordinate.Y):0}%"; } }

        public override IIcon Icon { get { return _icon; } }

        #endregion Properties

        #region Texturing

        /// <summary>
        /// Every distinct Rotation is a separate cache key, and HspSphereCache sets CacheLimit to
        /// 2.
        /// </summary>
        protected override IMultiResolutionTexture GetTexture()
        { return _cache[Rotation, TextureCacheAccess.QuickNowPrettyLater]; }

        public override NamedPalette Filter
        {
            get => _cache.Filter;
            set
            {
                if (!ReferenceEquals(_cache.Filter, value))
                {
                    _cache.Filter = value;
                    _cache.Clear();
                }
            }
        }

        #endregion Texturing
    }

    public sealed class HspSphereCache : LazyTextureCache<SphereRotation>
    {
        public HspSphereCache(int lowQuality, int highQuality, int padding)
          : base(
                lowQuality: new Size(lowQuality, lowQuality),
                highQuality: new Size(highQuality, highQuality),
                padding: padding
          )
        { this.CacheLimit = 2; }

        protected override Bitmap CreateTexture(Size size, int padding, SphereRotation rotation, CancellationToken token)
        {
            // Padding is added on every side, so a 256 texture gives a 260-pixel bitmap, and
            // pixels are written offset by the padding.
            Bitmap bmp = new Bitmap(size.Width + (2 * padding), size.Height + (2 * padding), PixelFormat.Format32bppRgba);

            // The rotated unit sphere's equatorial plane sets the frame: its X and Y axes measure
            // hue and its Z axis measures luminance.
            Sphere unitSphere = rotation.Sphere(new CircleF(0.0f, 0.0f, 1.0f));
            Plane equatorialPlane = unitSphere.EquatorialPlane;

            // Both maps take [0, size] to [-1, 1]. Sampling at x + 0.5 hits pixel centres, so x =
            // 0 at width 48 maps to about −0.979.
            NumberMap column = new NumberMap(0.0, size.Width, -1.0, 1.0);
            NumberMap row = new NumberMap(0.0, size.Height, -1.0, 1.0);

            using (BitmapData output = bmp.Lock())
            {
                for (int x = 0; x < size.Width; ++x)
                {
                    // Cancellation is checked once per column, and the bitmap is returned partly
                    // filled.
                    if (token.IsCancellationRequested)
                    {
                        return bmp;
                    }

                    for (int y = 0; y < size.Height; ++y)
                    {
                        double dx = column.Map(x + 0.5);
                        double dy = row.Map(y + 0.5);
                        double ds = (dx * dx) + (dy * dy);
                        // Pixels outside the disc are pulled onto its rim, so the corners repeat
                        // the edge colours.
                        if (ds > 1.0)
                        {
                            ds = 1.0 / Math.Sqrt(ds);
                            dx *= ds;
                            dy *= ds;
                        }

                        // The 2D point is lifted onto the front hemisphere; together with the rim
                        // projection, this keeps displacement a unit vector.
                        double dz = 1.0 - (dx * dx) - (dy * dy);
                        if (dz <= 0.0)
                        {
                            dz = 0.0;
                        }
                        else
                        {
                            dz = Math.Sqrt(dz);
                        }

                        Vector3d displacement = new Vector3d(dx, dy, dz);
                        // In RhinoCommon, Vector3d * Vector3d is the dot product, so this gives
                        // the azimuth of the direction within the equatorial plane.
                        double a = Math.Atan2(
                          equatorialPlane.YAxis * displacement,
                          equatorialPlane.XAxis * displacement);
                        double d = Math.Acos(equatorialPlane.ZAxis * displacement);

                        //Convert displacement to colour
                        float hue = (float)Maths.Wrap(a * (180.0 / Math.PI), 0.0, 360.0);
                        float sat = (float)rotation.Perpendicular;
                        // This is the angle from the pole: d = 0 gives luminance 1, d = π gives 0,
                        // and a direction lying in the equator gives 0.5.
                        float lum = 1.0f - (float)(d / Math.PI).Clip(0.0, 1.0);

                        ColourConversions.Hsp_Rgb(hue, sat, lum,
                          out float r, out float g, out float b);
                        Color colour = new Color(r, g, b, 1.0f);
                        output.SetPixel(x + padding, y + padding, colour);
                    }
                }

                if (padding > 0)
                {
                    output.FrameEdges(padding);
                }
            }

            return bmp;
        }

        private class NumberMap
        {
            private readonly double _parameter0;
            private readonly double _factor0;

            private readonly double _parameter1;
            private readonly double _factor1;

            public NumberMap(double source0, double source1, double target0, double target1)
            {
                _parameter0 = source0;
                _parameter1 = target0;
                _factor0 = _factor1 = 0.0;

                double sourceInterval = source1 - source0;
                double targetInterval = target1 - target0;

                // A source or target interval narrower than 1e-64 leaves both factors at zero, and
                // Map then returns target0 for every input.
                if (Math.Abs(targetInterval) < 1e-64)
                {
                    return;
                }
                if (Math.Abs(sourceInterval) < 1e-64)
                {
                    return;
                }

                _factor0 = 1.0 / sourceInterval;
                _factor1 = targetInterval;
            }

            public double Map(double number)
            {
                // Example with [0, 48] → [-1, 1]: factor0 = 1/48 and factor1 = 2, so Map(24) = -1
                // + 0.5 · 2 = 0.
                number = (number - _parameter0) * _factor0;
                return _parameter1 + (number * _factor1);
            }
        }
    }
}
