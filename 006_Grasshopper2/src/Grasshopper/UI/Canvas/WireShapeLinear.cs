/*
 * Wire shape that is a straight segment from source to target. Projection, distance and
 * intersection all use that line.
 */
using Eto.Drawing;
using Grasshopper.Extensions;

namespace Grasshopper.UI.Canvas
{
internal sealed class WireShapeLinear : WireShape
{
public WireShapeLinear(PointF source, PointF target) : base(source, target)
{
Spline = new LineF(source, target);
Bounds = Spline.Bounds;
}

public LineF Spline { get; }
public override RectangleF Bounds { get; }

public override PointF Project(PointF point)
{
return Spline.ClosestPoint(point, true);
}

/// <summary>
/// Distance is measured to the closest point returned by LineF.ClosestPoint, the same point Project
/// returns.
/// </summary>
public override float DistanceTo(PointF point)
{
return Spline.ClosestPoint(point, true).Distance(point);
}

public override bool Intersects(RectangleF box)
{
return Spline.Intersect(box, out _, out _) > 0;
}

public override void Draw(Graphics graphics, Pen edge)
{
graphics.DrawLine(edge, Spline);
}
}
}
