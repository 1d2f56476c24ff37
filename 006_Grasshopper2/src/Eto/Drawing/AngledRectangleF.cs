/*
 * Represents a possibly rotated rectangle as four corners A, B, C and D, taken from the source
 * rectangle's bottom-left, bottom-right, top-right and top-left. The corners come from an
 * axis-aligned rectangle, from one rotated about an anchor, or from a baseline offset along its
 * perpendicular. Size, mid line, centre and angle are computed from the corners on every call.
 */
using System;
using Grasshopper2.Extensions;

namespace Eto.Drawing
{
    public readonly struct AngledRectangleF
    {
        public AngledRectangleF(RectangleF rectangle)
            : this(rectangle.BottomLeft, rectangle.BottomRight, rectangle.TopRight, rectangle.TopLeft)
        {

        }

        public AngledRectangleF(RectangleF rectangle, PointF anchor, float angle)
        {
            var mat = Matrix.FromRotationAt(angle, anchor);
            A = mat.TransformPoint(rectangle.BottomLeft);
            B = mat.TransformPoint(rectangle.BottomRight);
            C = mat.TransformPoint(rectangle.TopRight);
            D = mat.TransformPoint(rectangle.TopLeft);
        }

        public AngledRectangleF(LineF line, float descender, float ascender)
        {
            // (uʹ, vʹ) is the line's tangent turned a quarter turn, so A and B sit descender below
            // the line and C and D sit ascender above it.
            var uʹ = -line.TangentY;
            var vʹ = line.TangentX;

            A = new PointF(line.Start.X - descender * uʹ, line.Start.Y - descender * vʹ);
            B = new PointF(line.End.X - descender * uʹ, line.End.Y - descender * vʹ);
            C = new PointF(line.End.X + ascender * uʹ, line.End.Y + ascender * vʹ);
            D = new PointF(line.Start.X + ascender * uʹ, line.Start.Y + ascender * vʹ);
        }

        private AngledRectangleF(PointF a, PointF b, PointF c, PointF d)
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
        public bool IsEmpty => Width <= 1e-32 || Height <= 1e-32;

        public LineF MidLine
        {
            get
            {
                var a = 0.5f * A + 0.5f * D;
                var b = 0.5f * B + 0.5f * C;
                return new LineF(a, b);
            }
        }

        public AngledRectangleF Upright
        {
            get
            {
                var ζ = this;

                // Relabels the corners so that A.Y is at least D.Y and then A.X is at most B.X;
                // the four points themselves do not move.
                if (ζ.A.Y < ζ.D.Y)
                    ζ = new AngledRectangleF(ζ.D, ζ.C, ζ.B, ζ.A);

                if (ζ.A.X > ζ.B.X)
                    ζ = new AngledRectangleF(ζ.B, ζ.A, ζ.D, ζ.C);

                return ζ;
            }
        }

        public PointF Centre => new PointF(
            0.25f * A.X + 0.25f * B.X + 0.25f * C.X + 0.25f * D.X,
            0.25f * A.Y + 0.25f * B.Y + 0.25f * C.Y + 0.25f * D.Y);

        public float Angle => (float)(57.29577951308232 * Math.Atan2(B.Y - A.Y, B.X - A.X));

        /// <summary>
        /// Bilinear interpolation: x runs from the A–D edge to the B–C edge and y from the A–B edge
        /// to the D–C edge, so (0,0) is A, (1,1) is C and (0.5,0.5) is the centre.
        /// </summary>
        public PointF PointAt(float x, float y)
        {
            var a = new PointF((1 - x) * A.X + x * B.X, (1 - x) * A.Y + x * B.Y);
            var b = new PointF((1 - x) * D.X + x * C.X, (1 - x) * D.Y + x * C.Y);
            return new PointF((1 - y) * a.X + y * b.X, (1 - y) * a.Y + y * b.Y);
        }

        public GraphicsPath ToPath()
        {
            var path = new GraphicsPath();
            path.AddLines(A, B, C, D, A);
            return path;
        }

        public bool Contains(PointF point)
        {
            var axis = MidLine;
            // Inside means the point projects onto the mid line between its ends (parameter 0 to
            // 1) and lies within half the A–D side of it.
            var t = axis.ClosestParameter(point, false);
            if (t < 0 || t > 1)
                return false;

            var closest = axis.PointAt(t);
            return closest.Distance(point) <= 0.5f * A.Distance(D);
        }
    }
}
