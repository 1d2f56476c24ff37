/*
 * Stores a possibly rotated rectangle as four corners A, B, C, D. They are taken from a source
 * rectangle's BottomLeft, BottomRight, TopRight and TopLeft, rotated about an anchor, or built by
 * thickening a line. Width is the length of edge AB and Height the length of edge AD. The mid
 * line, centre, angle, bilinear point lookup, outline path and containment test are all derived
 * from those four corners. The struct is immutable, so Upright returns a relabelled copy instead
 * of changing its corners.
 */
using System;

using Eto.Drawing;
using Matrix = Eto.Drawing.Matrix;

namespace Grasshopper2.Eto.Drawing
{
    public readonly struct AngledRectangleF
    {
        public AngledRectangleF(RectangleF rectangle) : this(rectangle.BottomLeft, rectangle.BottomRight, rectangle.TopRight, rectangle.TopLeft) { }

        public AngledRectangleF(RectangleF rectangle, PointF anchor, float angle)
        {
            // Rotate points.
            var matrix = Matrix.FromRotationAt(angle, anchor);

            A = matrix.TransformPoint(rectangle.BottomLeft);
            B = matrix.TransformPoint(rectangle.BottomRight);
            C = matrix.TransformPoint(rectangle.TopRight);
            D = matrix.TransformPoint(rectangle.TopLeft);
        }

        /// <summary>
        /// The offset direction (dy, dx) equals (-TangentY, TangentX), the tangent turned by 90
        /// degrees. A and B move back along it by the descender, and C and D move forward by the
        /// ascender. For a line along +X with tangent (1, 0), A sits at Start.Y minus the descender
        /// and D at Start.Y plus the ascender.
        /// </summary>
        public AngledRectangleF(LineF line, float descender, float ascender)
        {
            var dy = -line.TangentY;
            var dx = line.TangentX;

            A = new PointF(line.Start.X - descender * dy, line.Start.Y - descender * dx);
            B = new PointF(line.End.X - descender * dy, line.End.Y - descender * dx);
            C = new PointF(line.End.X + ascender * dy, line.End.Y + ascender * dx);
            D = new PointF(line.Start.X + ascender * dy, line.Start.Y + ascender * dx);
        }

        AngledRectangleF(PointF a, PointF b, PointF c, PointF d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public PointF A { get; }
        public PointF B { get; }
        public PointF C { get; }
        public PointF D { get; }

        public float Width => A.Distance(B);
        public float Height => A.Distance(D);

        /// <summary>
        /// A zero-length edge in either direction makes the rectangle empty, as does a line-built
        /// rectangle with zero descender and ascender.
        /// </summary>
        public bool IsEmpty => Width <= 1e-32 || Height <= 1e-32;

        /// <summary>
        /// Runs from the midpoint of AD to the midpoint of BC, so it crosses the full width halfway
        /// up the height.
        /// </summary>
        public LineF MidLine => new LineF(0.5f * A + 0.5f * D, 0.5f * B + 0.5f * C);

        public AngledRectangleF Upright
        {
            get
            {
                var rectangle = this;

                // When A lies above D in Y, the AB and DC edges swap. The next test then swaps the
                // left and right sides, so the result has A.X <= B.X. A rectangle rotated by 180
                // degrees goes through both swaps.
                if (rectangle.A.Y < rectangle.D.Y)
                {
                    rectangle = new AngledRectangleF(rectangle.D, rectangle.C, rectangle.B, rectangle.A);
                }

                if (rectangle.A.X > rectangle.B.X)
                {
                    rectangle = new AngledRectangleF(rectangle.B, rectangle.A, rectangle.D, rectangle.C);
                }

                return rectangle;
            }
        }
        
        public PointF Centre => new PointF(0.25f * A.X + 0.25f * B.X + 0.25f * C.X + 0.25f * D.X, 0.25f * A.Y + 0.25f * B.Y + 0.25f * C.Y + 0.25f * D.Y);

        /// <summary>
        /// Gives the direction of edge AB in degrees, measured from the +X axis, within -180 to
        /// 180.
        /// </summary>
        public float Angle => (float)(180 / Math.PI * Math.Atan2(B.Y - A.Y, B.X - A.X));

        /// <summary>
        /// Bilinear lookup: (0,0) gives A, (1,0) gives B, (1,1) gives C and (0,1) gives D. Values
        /// outside 0..1 extrapolate past the edges.
        /// </summary>
        public PointF PointAt(float x, float y)
        {
            var pAB = new PointF((1 - x) * A.X + x * B.X, (1 - x) * A.Y + x * B.Y);
            var pDC = new PointF((1 - x) * D.X + x * C.X, (1 - x) * D.Y + x * C.Y);
            return new PointF((1 - y) * pAB.X + y * pDC.X, (1 - y) * pAB.Y + y * pDC.Y);
        }

        public GraphicsPath ToPath()
        {
            var path = new GraphicsPath();
            // Repeating A closes the outline.
            path.AddLines(A, B, C, D, A);
            return path;
        }

        /// <summary>
        /// Approximate containment test, measured as the distance from the mid line.
        /// </summary>
        public bool Contains(PointF point)
        {
            var lineAlpha = MidLine;
            float t = lineAlpha.ClosestParameter(point, false);

            // Points that project beyond either end of the mid line are rejected. Otherwise a
            // point passes when its distance to the line is within half the AD length. For a
            // height of 4, a point 1.5 away passes and one 2.5 away fails.
            if (t < 0 || t > 1) { return false; }
            return lineAlpha.PointAt(t).Distance(point) <= 0.5f * A.Distance(D);
        }
    }
}
