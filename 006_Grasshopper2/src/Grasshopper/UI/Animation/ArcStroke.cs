using System;
using Eto.Drawing;
using Grasshopper.Extensions;
// ReSharper disable InconsistentNaming

namespace Grasshopper.UI.Animation
{
  /// <summary>
  /// Represents an arc stroke.
  /// </summary>
  public sealed class ArcStroke : IAnimatedStroke
  {
    private readonly ArcF _arc;

    /// <summary>
    /// The length of the arc.
    /// </summary>
    public float Length { get; }

    /// <summary>
    /// The start-point of the arc.
    /// </summary>
    public PointF Point0 { get; }
    
    /// <summary>
    /// The end-point of the arc.
    /// </summary>
    public PointF Point1 { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ArcStroke"/> class.
    /// </summary>
    /// <param name="arc">The arc corresponding to this stroke.</param>
    public ArcStroke(ArcF arc)
    {
      _arc = arc;
      Point0 = arc.PointAt(arc.Start);
      Point1 = arc.PointAt(arc.Start + arc.Sweep);
      Length = arc.Length;
    }

    /// <summary>
    /// Appends a specific portion of the arc to a graphics path.
    /// </summary>
    /// <param name="path">The graphics path to append the stroke to.</param>
    /// <param name="t0">The starting position on the stroke as a value between 0.0 and 1.0.</param>
    /// <param name="t1">The stopping position on the stroke as a value between 0.0 and 1.0.</param>
    public void AppendStroke(GraphicsPath path, double t0, double t1)
    {
      // Same early exit as the other strokes, so an empty or fully outside portion adds nothing to
      // the path.
      if (t0 >= 1.0 || t1 <= 0.0 || t0.Equals(t1)) return;

      // The full arc is appended unchanged when the whole stroke is requested, avoiding any
      // rounding in start and sweep.
      if (t0 <= 0.0 && t1 >= 1.0)
      {
        path.AddArc(_arc);
        return;
      }

      // Start and sweep scale linearly with t, so t0 = 0.25 on an arc starting at 0 with sweep 360
      // begins at 90 degrees.
      var start = _arc.Start + Convert.ToSingle(t0) * _arc.Sweep;
      // Partial ranges are not clamped here, so t0 below 0.0 or t1 above 1.0 would extend the arc
      // beyond its own ends; the compound stroke clips before calling.
      var sweep = _arc.Sweep * Convert.ToSingle(t1 - t0);

      path.AddArc(new ArcF(_arc.Centre, _arc.Radius, start, sweep));
    }
  }
}
