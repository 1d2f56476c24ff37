/*
 * Builds a wire from two circular arcs that leave the source and enter the target horizontally.
 * When the ends are far apart, a straight connector joins the arcs; when they are nearly level,
 * the whole wire is one straight line. The constructor picks one of these three layouts.
 * Projection, intersection and drawing branch on SourceArc.IsUnset and Connector.IsValid.
 */
#region Using directives

using System;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

#endregion

namespace Grasshopper2.UI.Canvas
{
  internal sealed class WireShapeBiArc : WireShape
  {
    public WireShapeBiArc(PointF source, PointF target) : base(source, target)
    {
      var w = Math.Abs(source.X - target.X);
      var h = Math.Abs(source.Y - target.Y);
      // A nearly level pair becomes one straight line: a vertical gap under 3, or under 1% of the
      // horizontal gap. For example, w=500 and h=4 gives a line because 4 < 5.
      if (h < 3.0f || h < 0.01 * w)
      {
        SourceArc = ArcF.Unset;
        TargetArc = ArcF.Unset;
        Connector = new LineF(source, target);
        Bounds    = Connector.Bounds;
        return;
      }

      // Each arc turns through a point 60 units right of the source or left of the target.
      const int tangentDistance = 60;
      var mid1Start = source.Move(tangentDistance, 0);
      var mid2End   = target.Move(-tangentDistance, 0);
      var connect   = new LineF(mid1Start, mid2End);
      var connectL  = connect.Length;

      // When those turning points are at most 120 apart, both arcs meet at the midpoint and there
      // is no connector.
      if (connectL <= tangentDistance * 2.0f)
      {
        SourceArc = ArcF.CreateTangent(source, connect.PointAt(0.5f), mid1Start);
        TargetArc = ArcF.CreateTangent(target, connect.PointAt(0.5f), mid2End).Reverse();
        Connector = LineF.Unset;
      }
      else
      {
        // Each arc ends 60 units along the connecting line; for a length of 300 that is at 20% and
        // 80%, with the connector between.
        var tanFrac = tangentDistance / connectL;
        var mid1End = connect.PointAt(0.0f + tanFrac);
        var mid2Start = connect.PointAt(1.0f - tanFrac);

        SourceArc = ArcF.CreateTangent(source, mid1End, mid1Start);
        TargetArc = ArcF.CreateTangent(target, mid2Start, mid2End).Reverse();
        Connector = new LineF(mid1End, mid2Start);
      }

      Bounds = RectangleF.Union(SourceArc.Bounds, TargetArc.Bounds);
    }

    public ArcF  SourceArc { get; }
    public ArcF TargetArc { get; }
    public LineF Connector { get; }

    public override RectangleF Bounds { get; }

    /// <summary>
    /// Returns the nearest of the arc and connector candidates; without a connector, c equals a1,
    /// so ties go to the source arc.
    /// </summary>
    public override PointF Project(PointF point)
    {
      if (SourceArc.IsUnset)
        return Connector.ClosestPoint(point, true);

      var a1 = SourceArc.ClosestPoint(point);
      var a2 = TargetArc.ClosestPoint(point);
      var c = a1;
      if (Connector.IsValid)
        c = Connector.ClosestPoint(point, true);
      
      var d1 = a1.Distance(point);
      var d2 = a2.Distance(point);
      var d3 = c.Distance(point);
      if (d1 <= d2 && d1 <= d3) return a1;
      if (d2 <= d1 && d2 <= d3) return a2;
      return c;
    }
    public override float DistanceTo(PointF point)
    {
      return Project(point).Distance(point);
    }
    /// <summary>
    /// Each arc is sampled at 101 evenly spaced angles, and the test passes if any sample lies in
    /// the box.
    /// </summary>
    public override bool Intersects(RectangleF box)
    {
      if (Connector.IsValid)
        if (Connector.Intersect(box, out var _, out var _) > 0)
          return true;

      if (!SourceArc.IsUnset)
        for (int i = 0; i <= 100; ++i)
          if (box.Contains(SourceArc.PointAt(SourceArc.Start + 0.01f * i * SourceArc.Sweep)))
            return true;
      if (!TargetArc.IsUnset)
        for (int i = 0; i <= 100; ++i)
          if (box.Contains(TargetArc.PointAt(TargetArc.Start + 0.01f * i * TargetArc.Sweep)))
            return true;

      return false;
    }
    /// <summary>
    /// The path runs source arc, then connector if any, then target arc, so it is stroked as a
    /// single figure.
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
