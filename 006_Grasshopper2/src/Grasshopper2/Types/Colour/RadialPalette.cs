/*
 * Colours points of a disc from a ring of palette colours around a single central colour. The
 * palette becomes a cyclic gradient sampled by angle, and a cubic spline of the radius decides how
 * far that gradient colour is pulled towards the central colour. ColourAt normalises a point
 * against a disc, ColourAtOrthogonal turns offsets into angle and radius, and ColourAtRadial does
 * the blending.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using MathNet.Numerics.Interpolation;
using System;
using Drawing = Eto.Drawing;

namespace Grasshopper2.Types.Colour
{
    public sealed class RadialPalette : IComparable<RadialPalette>, IEquatable<RadialPalette>
    {
        #region statics
        /// <summary>
        /// Each access builds a new instance; the first colour becomes Central and the rest form
        /// the ring.
        /// </summary>
        public static RadialPalette SpectralPalette => new RadialPalette(Colors.White, Colors.Crimson, Colors.Gold, Colors.YellowGreen, Colors.Teal, Colors.Blue, Colors.Purple);
        public static RadialPalette BrownPalette => new RadialPalette(Colors.White, Colors.Brown, Colors.RosyBrown, Colors.SandyBrown, Colors.Beige, Colors.Gray, Colors.Chocolate);

        /// <summary>
        /// Spline runs from 1 at radius 0 to 0 at radius 1, with flat slopes at both ends.
        /// </summary>
        private static readonly IInterpolation _radial = CubicSpline.InterpolateBoundariesSorted(
            new[] { 0.0, 1.0 }, new[] { 1.0, 0.0 },
            SplineBoundaryCondition.FirstDerivative, 0,
            SplineBoundaryCondition.FirstDerivative, 0);

        #endregion

        private readonly int _hash;

        public Drawing.Color[] Palette { get; }
        public Drawing.Color Central { get; }
        public Gradient Gradient { get; }

        private RadialPalette(Drawing.Color central, params Drawing.Color[] palette)
            : this(central, palette, CreateGradient(palette))
        { }
        private RadialPalette(Drawing.Color central, Drawing.Color[] palette, Gradient gradient)
        {
            Central = central;
            Palette = palette;
            Gradient = gradient;
            // Equality and ordering depend only on this hash of the text form of the central and
            // ring colours.
            _hash = (central + " -> " + string.Join(",", palette)).GetHashCode();
        }

        private static Gradient CreateGradient(Drawing.Color[] palette)
        {
            // One extra grip sits at parameter 1.0 with its index wrapped back into range. For six
            // colours, grips land at 0, 1/6, …, 1.
            var grips = new GradientGrip[palette.Length + 1];
            for (int i = 0; i <= palette.Length; i++)
            {
                int idx = Maths.Wrap(i, 0, palette.Length);
                grips[i] = new GradientGrip(((double)i) / palette.Length, palette[idx]);
            }
            return new GripGradient(Progression.Cyclic, Space3.Rgb, grips);
        }

        public RadialPalette ModifyCentralColour(Drawing.Color central)
        {
            // Returning the same instance skips rebuilding; otherwise the existing gradient is
            // shared and only the central colour changes.
            if (central.Equals(Central))
                return this;
            else
                return new RadialPalette(central, Palette, Gradient);
        }

        public Drawing.Color ColourAtRadial(double angle, double radius)
        {
            // At the centre d is 1 and at the rim d is 0.
            var d = _radial.Interpolate(radius);
            var res = Gradient.ColourAt(angle);
            return res.MoveTo(Central, (float)d, true);
        }

        public Drawing.Color ColourAtOrthogonal(double dx, double dy)
        {
            // Wrap folds negative Atan2 results into the 0..1 range.
            double angle = 0.15915494309189535 * System.Math.Atan2(dy, dx);
            angle = Maths.Wrap(angle, 0, 1);
            angle = System.Math.Round(angle, 3);
            double radius = System.Math.Sqrt(dx * dx + dy * dy);
            return ColourAtRadial(angle, radius);
        }

        public Drawing.Color ColourAt(Drawing.PointF point, CircleF disc)
        {
            // Clamping keeps the normalised radius at or below 1, so the spline never extrapolates
            // here.
            point = disc.ClosestPointOnDisc(point);
            double dx = (point.X - disc.Centre.X) / disc.Radius;
            double dy = (point.Y - disc.Centre.Y) / disc.Radius;
            return ColourAtOrthogonal(dx, dy);
        }

        public int CompareTo(RadialPalette? other)
        {
            if (other is null) return 1;
            // Unequal palettes can compare as equal if their hashes collide.
            return _hash.CompareTo(other._hash);
        }

        public bool Equals(RadialPalette? other)
        {
            if (other is null) return false;
            return _hash.Equals(other._hash);
        }
    }
}
