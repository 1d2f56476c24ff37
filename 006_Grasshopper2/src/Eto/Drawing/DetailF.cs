using System;
using Grasshopper2.Extensions;

namespace Eto.Drawing
{
    /// <summary>
    /// Two circles and the tangent lines between them.
    /// </summary>
    public readonly struct DetailF
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="DetailF"/> struct.
        /// </summary>
        /// <param name="focusRadius">Radius of <see cref="Focus"/>.</param>
        /// <param name="magnifierRadius">Radius of <see cref="Magnifier"/>.</param>
        public DetailF(PointF focus, PointF magnifier, float focusRadius, float magnifierRadius)
            : this(new CircleF(focus, focusRadius), new CircleF(magnifier, magnifierRadius))
        { }

        /// <summary>
        /// Initialises a new instance of the <see cref="DetailF"/> struct.
        /// </summary>
        public DetailF(CircleF focus, CircleF magnifier)
        {
            Focus = focus;
            Magnifier = magnifier;

            var radius0 = focus.Radius;
            var radius1 = magnifier.Radius;
            var x0 = focus.Centre.X;
            var y0 = focus.Centre.Y;
            var x1 = magnifier.Centre.X;
            var y1 = magnifier.Centre.Y;
            var dx = x1 - x0;
            // A tiny dx is replaced so the later square root never sees zero when the centres
            // share an x.
            if (Math.Abs(dx) < 1e-6)
            {
                dx = 1e-6f;
            }
            var dy = y1 - y0;
            var d2 = dx * dx + dy * dy;

            // Negated so that -angle0 below restores the direction from focus to magnifier.
            var angle0 = -Math.Atan2(dy, dx);
            // Tangents tilt by the asin of the radius difference over the centre gap; if one
            // circle holds the other this is above 1 in size and gives NaN.
            var angle1 = Math.Asin((radius1 - radius0) / Math.Sqrt(d2));
            // Each tangent point lies a quarter turn off the direction of the centre line,
            // corrected by angle1.
            var angle2 = Math.PI / 2;

            var x2 = x0 + radius0 * Math.Cos(-angle0 + angle1 + angle2);
            var y2 = y0 + radius0 * Math.Sin(-angle0 + angle1 + angle2);
            var x3 = x1 + radius1 * Math.Cos(-angle0 + angle1 + angle2);
            var y3 = y1 + radius1 * Math.Sin(-angle0 + angle1 + angle2);

            Tangent1 = new LineF((float)x2, (float)y2, (float)x3, (float)y3);

            // The second tangent mirrors the first across the centre line.
            x2 = x0 + radius0 * Math.Cos(-angle0 - angle1 - angle2);
            y2 = y0 + radius0 * Math.Sin(-angle0 - angle1 - angle2);
            x3 = x1 + radius1 * Math.Cos(-angle0 - angle1 - angle2);
            y3 = y1 + radius1 * Math.Sin(-angle0 - angle1 - angle2);

            Tangent2 = new LineF((float)x2, (float)y2, (float)x3, (float)y3);
        }
        /// <value>
        /// <see cref="CircleF"/> representing the focus surface.
        /// </value>
        public CircleF Focus { get; }

        /// <value>
        /// <see cref="CircleF"/> representing the magnification surface.
        /// </value>
        public CircleF Magnifier { get; }

        /// <value>
        /// The first tangent line between the fields.
        /// </value>
        public LineF Tangent1 { get; }

        /// <value>
        /// The second tangent between the fields.
        /// </value>
        public LineF Tangent2 { get; }
    }
}
