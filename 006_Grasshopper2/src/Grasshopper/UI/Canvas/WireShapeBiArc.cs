/*
 * Wire shape made of two circular arcs, optionally joined by a straight segment, or a single line
 * when the endpoints are nearly level. The constructor picks the case and stores the parts;
 * Project, Intersects and Draw each work on whichever parts are set.
 */
using System;
using Grasshopper.Extensions;
using Eto.Drawing;

namespace Grasshopper.UI.Canvas
{
internal sealed class WireShapeBiArc : WireShape
{
public WireShapeBiArc(PointF source, PointF target) : base(source, target)
{
var adx = Math.Abs(source.X - target.X);
var ady = Math.Abs(source.Y - target.Y);

// Nearly level endpoints, less than 3 units apart vertically or less than 1% of the horizontal
// gap, get a plain line with both arcs unset.
if (ady < 3 || ady < 0.01 * adx)
{
SourceArc = ArcF.Unset;
TargetArc = ArcF.Unset;
Connector = new LineF(source, target);
Bounds = Connector.Bounds;
return;
}

// Define the offset used to compute smooth tangents.
int offset = 60;
// Tangent points lie 60 units right of the source and 60 units left of the target.
PointF loc1 = source.Move(offset, 0);
PointF loc2 = target.Move(-offset, 0);

var diag = new LineF(loc1, loc2);
float len = diag.Length;
// When the two tangent points are at most 120 units apart, both arcs meet at the midpoint of the
// diagonal and no connector is used.
if (len <= offset * 2)
{
SourceArc = ArcF.CreateTangent(source, diag.PointAt(0.5f), loc1);
TargetArc = ArcF.CreateTangent(target, diag.PointAt(0.5f), loc2).Reverse();
Connector = LineF.Unset;
}
else
{
// Arcs end 60 units along the diagonal from each end. Example: source (0,0), target (300,100)
// gives a diagonal of about 205.9, ratio about 0.29.
float ratio = offset / len;
var discontinuity1 = diag.PointAt(0.0f + ratio);
var discontinuity2 = diag.PointAt(1.0f - ratio);

SourceArc = ArcF.CreateTangent(source, discontinuity1, loc1);
TargetArc = ArcF.CreateTangent(target, discontinuity2, loc2).Reverse();
Connector = new LineF(discontinuity1, discontinuity2);
}

Bounds = RectangleF.Union(SourceArc.Bounds, TargetArc.Bounds);
}

public ArcF SourceArc { get; }
public ArcF TargetArc { get; }
public LineF Connector { get; }
public override RectangleF Bounds { get; }

/// <summary>
/// Returns the nearest of the three candidates. Without a connector the third candidate is the
/// source-arc point, so ties go to the source arc.
/// </summary>
public override PointF Project(PointF point)
{
// A straight connector without arcs is a special case.
if (SourceArc.IsUnset)
return Connector.ClosestPoint(point, true);

var aPoint = SourceArc.ClosestPoint(point);
var bPoint = TargetArc.ClosestPoint(point);
PointF ptd = aPoint;
if (Connector.IsValid)
ptd = Connector.ClosestPoint(point, true);

float aDistance = aPoint.Distance(point);
float bDistance = bPoint.Distance(point);
float cDistance = ptd.Distance(point);

if (aDistance <= bDistance && aDistance <= cDistance)
return aPoint;
if (bDistance <= aDistance && bDistance <= cDistance)
return bPoint;

return ptd;
}

public override float DistanceTo(PointF point)
{
return Project(point).Distance(point);
}

public override bool Intersects(RectangleF box)
{
if (Connector.IsValid)
{
if (Connector.Intersect(box, out _, out _) > 0)
return true;
}

// Each arc is tested at 101 points spaced evenly from start to start plus sweep.
if (!SourceArc.IsUnset)
{
for (int i = 0; i <= 100; i++)
{
if (box.Contains(SourceArc.PointAt(SourceArc.Start + 0.01f * i * SourceArc.Sweep)))
return true;
}
}

if (!TargetArc.IsUnset)
{
for (int i = 0; i <= 100; i++)
{
if (box.Contains(TargetArc.PointAt(TargetArc.Start + 0.01f * i * TargetArc.Sweep)))
return true;
}
}

return false;
}

/// <summary>
/// The path appends the source arc, then the connector if there is one, then the reversed target
/// arc.
/// </summary>
public override void Draw(Graphics graphics, Pen edge)
{
if (SourceArc.IsUnset)
{
graphics.DrawLine(edge, Connector);
return;
}

using var path = new GraphicsPath();
path.AddArc(SourceArc);
if (Connector.IsValid)
path.AddLine(Connector);
path.AddArc(TargetArc);

graphics.DrawPath(edge, path);
}
}
}
