using Eto.Drawing;
// ReSharper disable CompareOfFloatsByEqualityOperator
// ReSharper disable InconsistentNaming

namespace Grasshopper.UI.Animation
{
  /// <summary>
  /// Represents a gap stroke.
  /// </summary>
  public sealed class GapStroke : IAnimatedStroke
  {
    /// <summary>
    /// The length of the gap stroke (typically zero).
    /// </summary>
    public float Length { get; }

    /// <summary>
    /// The start-point of the gap stroke.
    /// </summary>
    public PointF Point0 { get; }
    
    /// <summary>
    /// The end-point of the gap stroke.
    /// </summary>
    public PointF Point1 { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="GapStroke"/> class.
    /// </summary>
    /// <param name="point0">The location of the start of the gap stroke.</param>
    /// <param name="point1">The location of the end of the gap stroke.</param>
    public GapStroke(PointF point0, PointF point1)
    {
      Point0 = point0;
      Point1 = point1;
      Length = point0.Distance(point1);
    }

    /// <summary>
    /// Appends a specific portion of the gap stroke to a graphics path.
    /// </summary>
    /// <param name="path">The graphics path to append the stroke to.</param>
    /// <param name="t0">The starting position on the stroke as a value between 0.0 and 1.0.</param>
    /// <param name="t1">The stopping position on the stroke as a value between 0.0 and 1.0.</param>
    public void AppendStroke(GraphicsPath path, double t0, double t1)
    {
      // A gap draws nothing; when any part of it is covered it starts a new figure so the next
      // stroke is not joined to the previous one.
      if (t0 >= 1.0 || t1 <= 0.0 || t0.Equals(t1)) return;
      // Its length still counts toward the compound length, which gives the gap a share of the
      // animation time.
      path.StartFigure();
    }
  }
}
