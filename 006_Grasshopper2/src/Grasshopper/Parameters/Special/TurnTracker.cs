using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper.Geometry;
using Grasshopper.Types.Numeric;
using Point = Eto.Drawing.Point;

namespace Grasshopper.Parameters.Special
{
  /// <summary>
  /// Records pointer angles around a pivot and adds up the signed turn between successive samples.
  /// </summary>
  public sealed class TurnTracker
  {
    List<PointF> Track { get; } = new();
    List<Angle> Angles { get; } = new();

    public TurnTracker(Angle initial)
    {
      Initial = initial;
    }

    public Angle Initial { get; }

    public Angle Cumulative
    {
      get
      {
        var total = Angle.FromRadians(0);

        // Each step takes the smallest of the raw difference and the difference shifted by plus or
        // minus 2π; for example, going from 6.2 to 0.1 rad counts as about +0.18, not -6.1.
        for (var i = 1; i < Angles.Count; i++)
        {
          var prev = Angles[i - 1];
          var curr = Angles[i];

          // Calculate the raw difference in radians
          var rawDiff = curr - prev;

          // Normalize the difference to be between -π and π
          // This handles the wrap-around between 0 and 2π
          var normalizedDiff = rawDiff;
          var normalOption1 = curr - (prev - Angle.FromRadians(2 * Math.PI));
          var normalOption2 = curr - (prev + Angle.FromRadians(2 * Math.PI));

          // Choose the normalization that results in the smallest absolute difference
          var normalOption1Diff = Math.Abs(normalOption1.Radians);
          var normalOption2Diff = Math.Abs(normalOption2.Radians);
          var rawDiffAbs = Math.Abs(rawDiff.Radians);

          // Use the normalized option that gives the minimum absolute difference
          if (rawDiffAbs <= normalOption1Diff && rawDiffAbs <= normalOption2Diff)
            normalizedDiff = rawDiff;
          else if (normalOption1Diff <= rawDiffAbs && normalOption1Diff <= normalOption2Diff)
            normalizedDiff = normalOption1;
          else 
            normalizedDiff = normalOption2;

          total += normalizedDiff;
        }

        return total;
      }
    }

    public void Record(PointF point, PointF pivot)
    {
      // A point on the pivot has no defined angle, so it is not recorded.
      if (point.Equals(pivot)) return;

      var a = Math.Atan2(point.Y - pivot.Y, point.X - pivot.X);

      // The internal track uses radians from [0 to 2π]
      if (a < 0) a += 2 * Math.PI;

      // Track and Angles are appended together and stay the same length.
      Track.Add(point);
      Angles.Add(Angle.FromRadians(a));
    }
  }
}
