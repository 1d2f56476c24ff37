using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper.Extensions;

// ReSharper disable PossibleMultipleEnumeration
// ReSharper disable ParameterTypeCanBeEnumerable.Global
// ReSharper disable ParameterTypeCanBeEnumerable.Local

namespace Grasshopper.UI.Animation
{
  /// <summary>
  /// Represents a compound stroke.
  /// </summary>
  public sealed class CompoundStroke : IAnimatedStroke
  {
    private readonly IAnimatedStroke[] _strokes;
    private readonly double[] _ts;

    /// <summary>
    /// The compound length of all the child strokes.
    /// </summary>
    public float Length { get; }

    /// <summary>
    /// The start-point of the compound stroke.
    /// </summary>
    public PointF Point0 { get; }

    /// <summary>
    /// The end-point of the compound stroke.
    /// </summary>
    public PointF Point1 { get; }

    /// <summary>
    /// The number of child strokes.
    /// </summary>
    public int Count { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="CompoundStroke"/> class.
    /// </summary>
    /// <param name="strokes">An enumerable collection of strokes.</param>
    public CompoundStroke(IEnumerable<IAnimatedStroke> strokes)
      : this(strokes.ToArray())
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CompoundStroke"/> class.
    /// </summary>
    /// <param name="strokes">An array of strokes.</param>
    public CompoundStroke(params IAnimatedStroke[] strokes)
    {
      // A copy of the array is kept, so later changes to the caller's array do not affect this
      // stroke.
      _strokes = strokes.Duplicate();
      if (_strokes.Length == 0) throw new ArgumentException("A compound must contain at least a single stroke.");

      Point0 = _strokes.First().Point0;
      Point1 = _strokes.Last().Point1;

      Count = _strokes.Length;
      var lengths = new float[Count];
      Length = 0.0f;
      for (var i = 0; i < Count; i++)
      {
        lengths[i] = _strokes[i].Length;
        Length += lengths[i];
      }
      // The total must be positive because it becomes a divisor below.
      if (Length < 1e-32) throw new ArgumentException("The sum-total of the stroke lengths must be significantly higher than zero.");

      var length = 1.0f / Length;

      // _ts holds cumulative boundaries: stroke i covers the range from _ts[i] to _ts[i + 1], in
      // proportion to its length.
      _ts = new double[Count + 1];
      _ts[0] = 0.0;
      // For example lengths 3 and 1 give boundaries 0.0, 0.75 and 1.0.
      for (var i = 0; i < Count; i++) _ts[i + 1] = _ts[i] + lengths[i] * length;
      // The last boundary is forced to exactly 1.0 so float rounding cannot leave a sliver
      // uncovered at the end.
      _ts[Count] = 1.0;
    }

    /// <summary>
    /// Appends a specific portion of the compound stroke to a graphics path.
    /// </summary>
    /// <param name="path">The graphics path to append the stroke to.</param>
    /// <param name="t0">The starting position on the stroke as a value between 0.0 and 1.0.</param>
    /// <param name="t1">The stopping position on the stroke as a value between 0.0 and 1.0.</param>
    public void AppendStroke(GraphicsPath path, double t0, double t1)
    {
      // When the whole compound is requested every child is drawn in full, skipping the per-stroke
      // remapping.
      if (t0 <= 0.0 && t1 >= 1.0)
      {
        foreach (var stroke in _strokes) stroke.AppendStroke(path, 0.0, 1.0);
        return;
      }

      for (var i = 0; i < Count; i++)
      {
        var j = i + 1;

        // Strokes ending at or before t0 are skipped; since boundaries ascend, the first stroke
        // starting at or after t1 ends the loop.
        if (t0 >= _ts[j]) continue;
        if (t1 <= _ts[i]) break;

        if ((t0 <= _ts[i] && t1 >= _ts[j]))
        {
          _strokes[i].AppendStroke(path, 0.0, 1.0);
          continue;
        }

        // The global range is remapped into the child's local 0 to 1 range, then clipped to the
        // child's bounds.
        var t = (t0 - _ts[i]) / (_ts[j] - _ts[i]);
        var s = (t1 - _ts[i]) / (_ts[j] - _ts[i]);

        t = t.Clip(0.0, 1.0);
        s = s.Clip(0.0, 1.0);
        // A zero-length local range is skipped so no degenerate segment is appended.
        if (t.Equals(s)) continue;

        _strokes[i].AppendStroke(path, t, s);
      }
    }

    /// <summary>
    /// Converts the compound stroke to an array of strokes.
    /// </summary>
    /// <returns>An array of strokes.</returns>
    public IAnimatedStroke[] ToArray()
    {
      return _strokes.Duplicate();
    }
  }
}
