using System;
using Eto.Drawing;
using Grasshopper.Extensions;
// ReSharper disable CompareOfFloatsByEqualityOperator
// ReSharper disable InconsistentNaming

namespace Grasshopper.UI.Animation
{
  /// <summary>
  /// Represents a straight line stroke.
  /// </summary>
  public sealed class LineStroke : IAnimatedStroke
  {
    /// <summary>
    /// The length of the straight line.
    /// </summary>
    public float Length { get; }

    /// <summary>
    /// The location of the start of the straight line.
    /// </summary>
    public PointF Point0 { get; }

    /// <summary>
    /// The location of the end of the straight line.
    /// </summary>
    public PointF Point1 { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="LineStroke"/> class.
    /// </summary>
    /// <param name="point0">The location of the start of the straight line.</param>
    /// <param name="point1">The location of the end of the straight line.</param>
    public LineStroke(PointF point0, PointF point1)
    {
      Point0 = point0;
      Point1 = point1;

      Length = point0.Distance(point1);
    }

    /// <summary>
    /// Appends a specific portion of the straight line to a graphics path.
    /// </summary>
    /// <param name="path">The graphics path to append the stroke to.</param>
    /// <param name="t0">The starting position on the stroke as a value between 0.0 and 1.0.</param>
    /// <param name="t1">The stopping position on the stroke as a value between 0.0 and 1.0.</param>
    public void AppendStroke(GraphicsPath path, double t0, double t1)
    {
      // Nothing is appended when the requested portion lies wholly outside the line or is empty,
      // so callers may pass out-of-range pairs freely.
      if (t0 >= 1.0 || t1 <= 0.0 || t0.Equals(t1)) return;

      var a = Point0;
      var b = Point1;

      // Each end is interpolated only when it falls strictly inside the line; otherwise the
      // original endpoint is kept, so t0 below 0.0 or t1 above 1.0 acts as a clamp.
      if (t0 > 0.0) a = Point0 + Convert.ToSingle(t0) * (Point1 - Point0);
      // For example t1 = 0.5 on a line from (0,0) to (10,0) ends the segment at (5,0).
      if (t1 < 1.0) b = Point0 + Convert.ToSingle(t1) * (Point1 - Point0);

      // ReSharper disable once PossibleNullReferenceException
      path.AddLine(a, b);
    }
  }
}
