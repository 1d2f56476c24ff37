/*
 * Default wire shape: a cubic Bezier whose handles run horizontally out of the source and into the
 * target. Hit testing uses the spline directly or a polyline approximation of it.
 */
using System;
using Eto.Drawing;
using Grasshopper.Extensions;


namespace Grasshopper.UI.Canvas
{
public sealed class WireShapeDefault : WireShape
{
public static BezierF CreateSpline(PointF source, PointF target)
{
#region Verify Points
// Coincident endpoints give a degenerate spline with no handle offset.
if (source.Equals(target))
return new BezierF(source, source, target, target);
#endregion

#region Compute Offsets
float width = target.X - source.X;
float height = target.Y - source.Y;
float sy = 0.75f * Math.Abs(height);
float sx = Math.Abs(0.75f * width);

// Handle length is 0.375 times the sum of the absolute horizontal and vertical spans. Example:
// (0,0) to (200,100) gives sx=150, sy=75 and offset 112.5, so the handles are (112.5,0) and
// (87.5,100).
float offset = 0.5f * sy + 0.5f * sx;
#endregion

#region Define Handles
var aHandle = new PointF(source.X + offset, source.Y);
var bHandle = new PointF(target.X - offset, target.Y);
#endregion

#region Create Spline
return new BezierF(source, aHandle, bHandle, target);
#endregion
}

public WireShapeDefault(PointF source, PointF target) : base(source, target)
{
Spline = CreateSpline(source, target);
Bounds = Spline.Bounds;
}

public BezierF Spline { get; }
public override RectangleF Bounds { get; }

public override PointF Project(PointF point)
{
float param = Spline.Project(point);
return Spline.PointAt(param);
}

public override float DistanceTo(PointF point)
{
return Spline.Distance(point);
}

public override bool Intersects(RectangleF box)
{
// The spline is approximated by a polyline with tolerance 2. The box is hit if it contains a
// vertex, or if any segment lies inside it or crosses it.
PointF[] poly = Spline.ToPolyline(2.0f);

for (int i = 0; i < poly.Length; i++)
{
if (box.Contains(poly[i]))
return true;
}

for (int i = 1; i < poly.Length; i++)
{
var line = new LineF(poly[i - 1], poly[i]);
RectangleF bounds = line.Bounds;
if (!box.Intersects(bounds))
continue;
if (box.Contains(bounds))
return true;
int count = line.Intersect(box, out float _, out float _);
if (count > 0)
return true;
}

return false;
}

public override void Draw(Graphics graphics, Pen edge)
{
graphics.DrawBezier(edge, Spline);
}
}
}
