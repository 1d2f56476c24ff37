/*
 * Represents a wire as a single straight line from outlet to inlet; projection, distance and box
 * intersection all go through that LineF. A dashed pen draws two halves from each end towards the
 * midpoint, so the dash pattern is symmetric.
 */
#region Using directives

using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

#endregion

namespace Grasshopper2.UI.Canvas
{
  internal sealed class WireShapeLinear : WireShape
  {
    public WireShapeLinear(PointF source, PointF target) : base(source, target)
    {
      Spline = new LineF(source, target);
      Bounds = Spline.Bounds;
    }
    public LineF      Spline { get; }
    public override RectangleF Bounds { get; }

    public override PointF Project(PointF point)
    {
      return Spline.ClosestPoint(point, true);
    }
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
      if (edge.DashStyle is null || edge.DashStyle.IsSolid)
        graphics.DrawLine(edge, Spline);
      else
      {
        graphics.DrawLine(edge, Spline.Start, Spline.PointAt(0.5f));
        graphics.DrawLine(edge, Spline.End,   Spline.PointAt(0.5f));
      }
    }
  }
}
