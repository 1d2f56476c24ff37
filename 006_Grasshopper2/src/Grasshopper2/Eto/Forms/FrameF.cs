using System;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Geometry;

using static Grasshopper2.Extensions.RectangleExtensionMethods;

namespace Grasshopper2.Eto.Forms
{
    /// <summary>
    /// A pseudo-struct, stores the rendering state of a 2d view.
    /// The <see cref="Boundary"/> variable refers to the rectangle in which the content is rendered,
    /// whereas the <see cref="X"/> and <see cref="Y"/> properties correspond with the range of pixel coordinates.
    /// Thus, <see cref="Boundary"/> is congruent with the <see cref="X"/> and <see cref="Y"/> ranges.
    /// </summary>
    public struct FrameF
    {
        /// <summary>
        /// Boundary is stored normalised, but the domains take their pixel ends from the raw
        /// rectangle, so Bottom maps to y0 and Top to y1, which flips the vertical axis to point
        /// upwards.
        /// </summary>
        public FrameF(RectangleF boundary, double x0, double x1, double y0, double y1)
        {
            Boundary = boundary.MakeIncreasing();
            X = new DomainF(boundary.Left, boundary.Right, x0, x1);
            Y = new DomainF(boundary.Bottom, boundary.Top, y0, y1);
        }

        public FrameF(DomainF x, DomainF y)
        {
            X = x;
            Y = y;
            // Domain pixel ends may run in either direction; Min and Max rebuild a rectangle with
            // positive height.
            Boundary = RectangleF.FromSides(x.Lower, Math.Min(y.Lower, y.Upper), x.Upper, Math.Max(y.Lower, y.Upper));
        }

        public DomainF X { get; }
        public DomainF Y { get; }

        public RectangleF Boundary { get; }
        /// <summary>
        /// Treated as normalised when both axes show the same units per pixel, within 1e-12.
        /// </summary>
        public bool IsNormalised => Math.Abs(X.UnitsPerPixel - Y.UnitsPerPixel) < 1e-12;

        // Conversion.
        public Point2d ToContent(PointF boundaryPoint) => new Point2d(X.ParameterAt(boundaryPoint.X), Y.ParameterAt(boundaryPoint.Y));
        public PointF ToBoundary(Point2d contentPoint) => new PointF(X.PixelAt(contentPoint.X), Y.PixelAt(contentPoint.Y));

        // Parameterisation.
        public bool IsVisible(Point2d point) => X.IsVisible(point.X) && Y.IsVisible(point.Y);

        // Translation.
        /// <summary>
        /// An equivalent frame, where the lengths in either direction are equal.
        /// </summary>
        public FrameF Normalise()
        {
            if (IsNormalised || Boundary.IsEmpty) { return this; }

            // The changed flag is ignored; the rebuilt limits are used either way.
            _ = Movement.NormaliseScaling(Boundary, X.Min, X.Max, Y.Min, Y.Max, out double x0ʹ, out double x1ʹ, out double y0ʹ, out double y1ʹ);

            var xʹ = new DomainF(X.Lower, X.Upper, x0ʹ, x1ʹ);
            var yʹ = new DomainF(Y.Lower, Y.Upper, y0ʹ, y1ʹ);
            return new FrameF(xʹ, yʹ);
        }

        public FrameF WithBoundary(RectangleF boundary)
        {
            // Returning this avoids rebuilding the domains when the boundary is unchanged.
            if (Boundary.Equals(boundary)) { return this; }
            return new FrameF(boundary, X.Min, X.Max, Y.Min, Y.Max);
        }

        public FrameF WithLimits(double x0, double x1, double y0, double y1) => new FrameF(Boundary, x0, x1, y0, y1);

        public FrameF Pan(PointF from, PointF to)
        {
            if (from.Equals(to)) { return this; }

            var dx = to.X - from.X;
            var dy = to.Y - from.Y;

            // A reversed domain, with Lower above Upper, needs the pixel delta flipped so content
            // still follows the pointer.
            if (X.Lower > X.Upper) { dx = -dx; }
            if (Y.Lower > Y.Upper) { dy = -dy; }

            return new FrameF(X.Pan(dx), Y.Pan(dy));
        }

        public FrameF Zoom(PointF from, PointF to)
        {
            // Only the vertical drag distance sets the zoom amount, applied to both axes about the
            // press point.
            var dy = to.Y - from.Y;
            return new FrameF(X.Zoom(from.X, dy), Y.Zoom(from.Y, dy));
        }

        public FrameF Interpolate(FrameF other, double factor) => new FrameF(X.Interpolate(other.X, factor), Y.Interpolate(other.Y, factor));

        public FrameF Limit((double, double, double, double) soft, (double, double, double, double) hard) =>
            new FrameF(X.Limit(soft.Item1, soft.Item2, hard.Item1, hard.Item2), Y.Limit(soft.Item3, soft.Item4, hard.Item3, hard.Item4));
    }
}
