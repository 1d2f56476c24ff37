/*
 * Joins a focus circle to a magnifier circle with the two outer tangent lines, solved once in the
 * constructor. Each tangent runs from a point on the focus to the matching point on the magnifier.
 */
using Eto.Drawing;
using System;

namespace Grasshopper2.Eto.Drawing
{
    public readonly struct DetailF
    {
        public DetailF(PointF focus, PointF magnifier, float focusRadius, float magnifierRadius)
          : this(new CircleF(focus, focusRadius), new CircleF(magnifier, magnifierRadius))
        { }

        public DetailF(CircleF focus, CircleF magnifier)
        {
            Focus = focus;
            Magnifier = magnifier;

            float r0 = focus.Radius;
            float r1 = magnifier.Radius;

            float cx0 = focus.Centre.X;
            float cy0 = focus.Centre.Y;

            float cx1 = magnifier.Centre.X;
            float cy1 = magnifier.Centre.Y;

            float dx = cx1 - cx0;
            // A tiny dx keeps h2 above zero even when the centres coincide, so the square root in
            // beta's denominator is never zero.
            if (Math.Abs(dx) < 1e-6)
            {
                dx = 1e-6f;
            }
            float dy = cy1 - cy0;

            float h2 = (dx * dx) + (dy * dy);
            double angle = -Math.Atan2(dy, dx);
            // beta tilts the touch points when the radii differ. When the radius difference
            // exceeds the centre distance, Asin returns NaN and so do the tangents. Example: focus
            // (0,0) and magnifier (10,0), both radius 1, give angle 0 and beta 0. Tangent1 then
            // runs (0,1)–(10,1) and Tangent2 runs (0,−1)–(10,−1).
            double beta = Math.Asin((r1 - r0) / Math.Sqrt(h2));
            double half = Math.PI / 2;

            float x00 = (float)(cx0 + (r0 * Math.Cos(-angle + beta + half)));
            float y00 = (float)(cy0 + (r0 * Math.Sin(-angle + beta + half)));
            float x10 = (float)(cx1 + (r1 * Math.Cos(-angle + beta + half)));
            float y10 = (float)(cy1 + (r1 * Math.Sin(-angle + beta + half)));

            Tangent1 = new LineF(x00, y00, x10, y10);

            float x01 = (float)(cx0 + (r0 * Math.Cos(-angle - beta - half)));
            float y01 = (float)(cy0 + (r0 * Math.Sin(-angle - beta - half)));
            float x11 = (float)(cx1 + (r1 * Math.Cos(-angle - beta - half)));
            float y11 = (float)(cy1 + (r1 * Math.Sin(-angle - beta - half)));

            Tangent2 = new LineF(x01, y01, x11, y11);
        }

        public CircleF Focus { get; }

        public CircleF Magnifier { get; }

        public LineF Tangent1 { get; }

        public LineF Tangent2 { get; }
    }
}
