/*
 * Models a rubber-band selection from a fixed start point to a moving end point and tests shapes
 * against it. Dragging leftwards makes it a crossing selection, which takes any shape touching the
 * box; otherwise a shape must lie wholly inside. Most tests compare bounding boxes first and do
 * exact geometry only when those don't decide.
 */
using System;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Canvas;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Render;
using Rhino.UI;

namespace Grasshopper.UI.Flex
{
  public class WindowSelection
  {
    public WindowSelection(PointF startPoint)
    {
      Point0 = startPoint;
      Point1 = startPoint;
    }

    private WindowSelection(PointF point0, PointF point1)
    {
      Point0 = point0;
      Point1 = point1;
    }

    /// <summary>
    /// When IsZero holds, every Selects overload returns false. IsEmpty also covers drags along a
    /// single axis.
    /// </summary>
    public Boolean IsZero => Point0 == Point1;
    public Boolean IsEmpty => Point0.X == Point1.X || Point0.Y == Point1.Y;
    public Boolean IsCrossing => Point1.X < Point0.X;

    internal Boolean IsDrawn { get; set; }

    public PointF Point0 { get; }
    public PointF Point1 { get; }

    /// <summary>
    /// Normalized so any drag direction gives a positive size, then shrunk by 1 in width and
    /// height.
    /// </summary>
    public RectangleF Box
    {
      get
      {
        RectangleF b = new RectangleF(Point0, Point1);
        b.Normalize();
        b.Width -= 1;
        b.Height -= 1;
        return b;
      }
    }

    /// <summary>
    /// Returns a new selection with the same start, since the points of an instance never change.
    /// </summary>
    public WindowSelection Adapt(PointF newEndPoint)
    {
      return new WindowSelection(Point0, newEndPoint);
    }

    public Boolean Selects(RectangleF rectangle, Single fuzz)
    {
      if (IsZero) { return false; }
      RectangleF box = Box.AdjustSides(fuzz);
      if (IsCrossing) { return box.Intersects(rectangle); }
      return box.Contains(rectangle);
    }

    /// <summary>
    /// In crossing mode a circle counts when the box point nearest its centre lies within the
    /// radius.
    /// </summary>
    public Boolean Selects(CircleF circle, Single fuzz)
    {
      if (IsZero) { return false; }
      RectangleF box = Box.AdjustSides(fuzz);
      if (IsCrossing)
      {
        PointF closest = box.ClosestPointIn(circle.Centre);
        return circle.Centre.Distance(closest) < circle.Radius;
      }
      return box.Contains(circle.Bounds);
    }

    public Boolean Selects(LineF line, Single fuzz)
    {
      if (IsZero) { return false; }
      RectangleF box = Box.AdjustSides(fuzz);
      if (IsCrossing)
      {
        // A line wholly inside the box is selected; otherwise the line crosses the box only if it
        // intersects the box edges.
        RectangleF lineBounds = line.Bounds;
        if (!box.Intersects(lineBounds)) { return false; }
        if (box.Contains(lineBounds)) { return true; }
        return line.Intersect(box, out _, out _) > 0;
      }
      return box.Contains(line.Bounds);
    }

    /// <summary>
    /// The curve is approximated by ToPolyline(2.0f). Any vertex inside the box, or any segment
    /// crossing it, selects the curve.
    /// </summary>
    public Boolean Selects(BezierF curve, Single fuzz)
    {
      if (IsZero) { return false; }
      RectangleF box = Box.AdjustSides(fuzz);
      if (IsCrossing)
      {
        RectangleF curveBounds = curve.Bounds;
        if (box.Contains(curveBounds)) { return true; }
        if (!box.Intersects(curveBounds)) { return false; }
        PointF[] points = curve.ToPolyline(2.0f);
        for (Int32 i = 0; i < points.Length; i++) { if (box.Contains(points[i], 0.0f)) { return true; } }
        for (Int32 i = 1; i < points.Length; i++)
        {
          LineF segment = new LineF(points[i - 1], points[i]);
          RectangleF segmentBounds = segment.Bounds;
          if (box.Intersects(segmentBounds))
          {
            if (box.Contains(segmentBounds)) { return true; }
            if (segment.Intersect(box, out _, out _) > 0) { return true; }
          }
        }
        return false;
      }
      return box.Contains(curve.Bounds);
    }

    /// <summary>
    /// Checking the endpoints first lets a wire with an end inside the box be selected without the
    /// general intersection test.
    /// </summary>
    public Boolean Selects(WireShape wire, Single fuzz)
    {
      if (IsZero) { return false; }
      RectangleF box = Box.AdjustSides(fuzz);
      if (IsCrossing)
      {
        RectangleF wireBounds = wire.Bounds;
        if (box.Contains(wireBounds)) { return true; }
        if (!box.Intersects(wireBounds)) { return false; }
        if (box.Contains(wire.Source)) { return true; }
        if (box.Contains(wire.Target)) { return true; }
        return wire.Intersects(box);
      }
      return box.Contains(wire.Bounds);
    }
  }

  /// <summary>
  /// A null control or window throws.
  /// </summary>
  public class WindowSelectionEventArgs : EventArgs
  {
    public WindowSelectionEventArgs(IFlexControl control, WindowSelection window)
    {
      if (control == null) { throw new ArgumentNullException(nameof(control)); }
      if (window == null) { throw new ArgumentNullException(nameof(window)); }
      Control = control;
      Window = window;
    }

    public IFlexControl Control { get; }
    public WindowSelection Window { get; }
  }
}
