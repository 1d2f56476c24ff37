/*
 * Collects plane preview settings from metadata and draws a plane as a square grid of lines plus X
 * and Y axis segments. The constructor defaults to line width 1, axis width 2, two lines on each
 * side and default colours. Metadata can override the axis colours, the grid colour and the line
 * count, but neither width is read from it. Draw takes every value explicitly and rescales the
 * grid spacing so its on-screen size stays between the given minimum and maximum.
 */
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Drawing;
using static Grasshopper.Data.Meta.StandardNames;

namespace Grasshopper.Preview
{
    public readonly struct DisplayPlane
    {
        public readonly Plane Plane;

        public readonly bool HasXAxisColour;
        public readonly bool HasYAxisColour;
        public readonly bool HasLineColour;
        public readonly bool HasAxisWidth;
        public readonly bool HasLineWidth;

        public readonly float AxisWidth;
        public readonly float LineWidth;

        public readonly Color XAxisColour;
        public readonly Color YAxisColour;
        public readonly Color LineColour;
        public readonly int LineCount;

        public DisplayPlane(Plane plane, MetaData meta)
        {
            Plane = plane;

            LineWidth = 1f;
            HasLineWidth = false;

            LineCount = 2;
            LineColour = default;
            HasLineColour = false;

            AxisWidth = 2f;
            HasAxisWidth = false;

            XAxisColour = default;
            HasXAxisColour = false;

            YAxisColour = default;
            HasYAxisColour = false;

            if(!meta.IsNullOrEmpty())
            {
                if (meta.Get(Display.XAxis, out Eto.Drawing.Color xAxisColour))
                  (HasXAxisColour, XAxisColour) = (true, xAxisColour.ToGdi());

                if (meta.Get(Display.YAxis, out Eto.Drawing.Color yAxisColour))
                  (HasYAxisColour, YAxisColour) = (true, yAxisColour.ToGdi());

                if (meta.Get(Display.PlaneLines, out Eto.Drawing.Color lineColour))
                  (HasLineColour, LineColour) = (true, lineColour.ToGdi());

                // Negative counts become 0. A count of 0 or 1 later suppresses the grid in Draw,
                // which requires a count above 1.
                if (meta.Get(Display.PlaneSize, out int sl))
                  LineCount = Math.Max(sl, 0);
            }
        }

        public static void Draw(DisplayPipeline pipeline, Plane plane,
            float minimumSize, float maximumSize,
            Color xAxisColour, Color yAxisColour, Color lineColour,
            int lineCount, float axisThickness, float lineThickness)
        {
            // Get pixel scale
            pipeline.Viewport.GetWorldToScreenScale(plane.Origin, out double px);

            // Get point scale
            var ps = 1.0;

            // Try to keep the plane size above the minimum, and below the
            // maximum.
            var s = 2 * lineCount * ps * px;

            // px is pixels per world unit at the origin, and s is the grid's pixel span at unit
            // spacing. With lineCount 2 and px 10, s is 40. A minimum of 100 then gives ps = 25 /
            // 10 = 2.5, so the grid spans 10 units, exactly 100 pixels. The divisor 4 equals 2 *
            // lineCount only for the default count of 2.
            if (s < minimumSize)
              ps = (minimumSize / 4.0) / px;

            // This test uses the original s, not the adjusted spacing. If a minimum above the
            // maximum triggers both tests, the maximum wins because it is applied last.
            if (s > maximumSize)
              ps = (maximumSize / 4.0) / px;

            if (lineCount > 1 && lineThickness > 0)
            {
                // With lineCount n, there are 2n + 1 lines in each direction at spacing ps,
                // running from -n to n. For n = 2 this makes a 5 by 5 lattice.
                for (var i = -lineCount; i <= lineCount; i++)
                {
                    // Draw a lattice-aligned grid on the XY plane
                    pipeline.DrawLineNoClip(plane.PointAt(i * ps, -lineCount * ps),
                                            plane.PointAt(i * ps, +lineCount * ps),
                                            lineColour, (int)lineThickness);

                    pipeline.DrawLineNoClip(plane.PointAt(-lineCount * ps, i * ps),
                                            plane.PointAt(+lineCount * ps, i * ps),
                                            lineColour, (int)lineThickness);
                }
            }

            if (axisThickness > 0)
            {
                // Draw positive axes from the origin
                var k = (double)Math.Max(lineCount, 1);

                pipeline.DrawLineNoClip(plane.Origin, plane.PointAt(k * ps, 0),
                                        xAxisColour, (int)axisThickness);

                pipeline.DrawLineNoClip(plane.Origin, plane.PointAt(0, k * ps),
                                        yAxisColour, (int)axisThickness);
            }
        }
    }
}
