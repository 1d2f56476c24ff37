/*
 * Describes an isometric cylinder between two screen axis points. Each end face is an ellipse
 * whose minor radius is half its major radius, rotated across the axis direction. Bounds is the
 * union of both face outlines. A face counts as visible when its elevation is higher than the
 * other's, so with equal elevations neither is.
 */
using Eto.Drawing;
using GrasshopperIO;
using System;

namespace Grasshopper2.Eto.Drawing
{
    public struct CylinderFIso
    {
        public CylinderFIso(PointF axis0, float elevation0, PointF axis1, float elevation1, float radius)
        {
            Axis0 = axis0;
            Axis1 = axis1;
            Elevation0 = elevation0;
            Elevation1 = elevation1;
            Radius = Math.Abs(radius);

            float dx = axis1.X - axis0.X;
            float dy = axis1.Y - axis0.Y;
            // Converted to degrees and turned 90°: an axis pointing straight down (dx 0, dy > 0)
            // gives 90 + 90 = 180.
            float angle = (float)Math.Atan2(dy, dx);
            angle *= 180 / (float)Math.PI;
            angle += 90;

            Face0 = new EllipseF(axis0, radius, radius * 0.5f, angle);
            Face1 = new EllipseF(axis1, radius, radius * 0.5f, angle);

            // The paths are needed only to measure bounds and are disposed right after.
            GraphicsPath path0 = Face0.ToPath();
            GraphicsPath path1 = Face1.ToPath();
            Bounds = RectangleF.Union(path0.Bounds, path1.Bounds);
            path0.Dispose();
            path1.Dispose();
        }

        public PointF Axis0 { get; }

        public PointF Axis1 { get; }

        public float Elevation0 { get; }

        public float Elevation1 { get; }

        public float Radius { get; }

        public RectangleF Bounds { get; }

        public EllipseF Face0 { get; }

        public EllipseF Face1 { get; }

        public bool Face0Visible => Elevation0 > Elevation1;

        public bool Face1Visible => Elevation1 > Elevation0;
    }
}
