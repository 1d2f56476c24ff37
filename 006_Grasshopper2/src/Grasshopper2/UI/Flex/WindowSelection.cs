using System;

using Eto.Drawing;

using Grasshopper2.Extensions;
using Grasshopper2.UI.Canvas;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.Flex;

/// <summary>
/// Class for adapting a selection window.
/// </summary>
public class WindowSelection
{
  #region constructors

  /// <summary>
  /// Creates a box by setting the anchor point.
  /// </summary>
  /// <param name="startPoint">Start point of the window.</param>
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

  #endregion

  #region properties

  /// <summary>
  /// True if the window is entirely empty.
  /// </summary>
  public bool IsZero => Point0 == Point1;

  /// <summary>
  /// True if the window has zero width or zero height.
  /// </summary>
  public bool IsEmpty => Point0.X == Point1.X || Point0.Y == Point1.Y;

  /// <summary>
  /// Returns true if this selection is in "crossing" mode, false if it is in "strict" mode.
  /// </summary>
  public bool IsCrossing => Point1.X < Point0.X;

  /// <summary>
  /// Gets or sets whether this window is being drawn.
  /// </summary>
  internal bool IsDrawn { get; set; }

  /// <summary>
  /// Gets the window's start point.
  /// </summary>
  public PointF Point0 { get; }

  /// <summary>
  /// Gets the window's end point.
  /// </summary>
  public PointF Point1 { get; }

  /// <summary>
  /// Gets a rectangular box from the window.
  /// </summary>
  public RectangleF Box
  {
    get
    {
      var box = new RectangleF(Point0, Point1);
      box.Normalize();
      // Width and height shrink by one after normalising, so a drag from (10,10) to (20,30) yields
      // a box 9 wide and 19 high.
      box.Width -= 1;
      box.Height -= 1;
      return box;
    }
  }

  #endregion

  #region methods

  /// <summary>
  /// Adapts the existing rectangle using this window.
  /// </summary>
  public WindowSelection Adapt(PointF newEndPoint) => new WindowSelection(Point0, newEndPoint);

  /// <summary>
  /// Determines if a rectangle is selected by this window.
  /// </summary>
  public bool Selects(RectangleF rectangle, float fuzz)
  {
    // A window whose two corners coincide selects nothing, even when fuzz would give it area.
    if (IsZero) return false;

    var box = Box.AdjustSides(fuzz);
    // Dragging right to left (Point1.X below Point0.X) means crossing mode: touching is enough.
    // Otherwise the shape must lie wholly inside.
    if (IsCrossing) return box.Intersects(rectangle);
    return box.Contains(rectangle);
  }

  /// <summary>
  /// Determines whether a circle is selected by this window.
  /// </summary>
  public bool Selects(CircleF circle, float fuzz)
  {
    if (IsZero) return false;

    var box = Box.AdjustSides(fuzz);
    if (IsCrossing)
    {
      var near = box.ClosestPointIn(circle.Centre);
      // Strict less-than: a circle whose edge only just reaches the box is not selected.
      return circle.Centre.Distance(near) < circle.Radius;
    }
    return box.Contains(circle.Bounds);
  }

  /// <summary>
  /// Determines whether a line is selected by this window.
  /// </summary>
  public bool Selects(LineF line, float fuzz)
  {
    if (IsZero) return false;

    var box = Box.AdjustSides(fuzz);
    if (IsCrossing)
    {
      // A line wholly inside the box is selected; otherwise it must cross one of the box edges.
      RectangleF bounds = line.Bounds;
      if (!box.Intersects(bounds)) return false;
      if (box.Contains(bounds)) return true;
      return line.Intersect(box, out _, out _) > 0;
    }
    return box.Contains(line.Bounds);
  }

  /// <summary>
  /// Determines whether a curve is selected by this window.
  /// </summary>
  public bool Selects(BezierF curve, float fuzz)
  {
    if (IsZero) return false;

    var box = Box.AdjustSides(fuzz);
    if (IsCrossing)
    {
      // Test: does the curve bounds enter the window?
      RectangleF bounds = curve.Bounds;
      // Cheap bounds tests settle most cases before the curve is turned into a polyline.
      if (box.Contains(bounds)) return true;
      if (!box.Intersects(bounds)) return false;
      // Test: any polyline vertices inside the window?
      PointF[] polyline = curve.ToPolyline(maxError: 2.0f);
      for (int i = 0; i < polyline.Length; i++)
        if (box.Contains(polyline[i], 0.0f))
          return true;
      // Test: any curve segments touch the window?
      for (int i = 1; i < polyline.Length; i++)
      {
        var segment = new LineF(
          start: polyline[i - 1],
          end: polyline[i]);
        RectangleF local = segment.Bounds;
        // Segments whose bounds miss the box are skipped before the costlier intersection test.
        if (!box.Intersects(local)) continue;
        if (box.Contains(local)) 
          return true;
        if (segment.Intersect(box, out _, out _) > 0)
          return true;
      }
      return false;
    }
    return box.Contains(curve.Bounds);
  }

  /// <summary>
  /// Determines whether a wire is selected by this window.
  /// </summary>
  public bool Selects(WireShape wire, float fuzz)
  {
    if (IsZero) return false;

    var box = Box.AdjustSides(fuzz);
    if (IsCrossing)
    {
      // Test: does the curve bounds enter the window?
      RectangleF bounds = wire.Bounds;
      // Same order as for curves: bounds first, then the two end handles, then the wire itself.
      if (box.Contains(bounds)) return true;
      if (!box.Intersects(bounds)) return false;
      // Test: is either one of the handles inside?
      if (box.Contains(wire.Source)) return true;
      if (box.Contains(wire.Target)) return true;
      // Test: any curve segments touch the window?
      return wire.Intersects(box);
    }
    return box.Contains(wire.Bounds);
  }

  #endregion
}

/// <summary>
/// Represents the parameter block for window selection.
/// </summary>
public class WindowSelectionEventArgs : EventArgs
{
  /// <summary>
  /// Initializes a new instance of the <see cref="WindowSelectionEventArgs"/> class.
  /// </summary>
  /// <param name="control">The control responsible for this window.</param>
  /// <param name="window">The window being adapted.</param>
  public WindowSelectionEventArgs(IFlexControl control, WindowSelection window)
  {
    Control = control ?? throw new ArgumentNullException(nameof(control));
    Window = window ?? throw new ArgumentNullException(nameof(window));
  }

  /// <summary>
  /// Gets the parent control.
  /// </summary>
  public IFlexControl Control { get; }

  /// <summary>
  /// Gets the current window.
  /// </summary>
  public WindowSelection Window { get; }
}
