using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Types.Numeric;

public readonly partial struct Angle
{
  /// <summary>
  /// No rotation, in radians.
  /// </summary>
  public static Angle Zero => new Angle(0.0, AngleKind.Radian);

  /// <summary>
  /// An angle stated as a spread (the square of its sine).
  /// </summary>
  public static Angle FromSpread(double spread) => new Angle(spread, AngleKind.Spread);

  /// <summary>
  /// The angle of a slope that rises <paramref name="rise"/> over a horizontal <paramref name="run"/>.
  /// </summary>
  public static Angle FromSlope(double run, double rise) => new Angle(Math.Atan2(rise, run), AngleKind.Radian);

  /// <summary>
  /// An angle of whole degrees, arc-minutes and arc-seconds, shown in seximal notation.
  /// </summary>
  public static Angle FromSeximal(int degrees, int minutes, int seconds)
    => FromSeximal(degrees + minutes / 60.0 + seconds / 3600.0);

  /// <summary>
  /// The unit that most of the angles are stated in; on a tie, the one that comes first.
  /// </summary>
  public static AngleKind MostCommonKind(params Angle[] angles)
  {
    if (angles == null || angles.Length == 0)
      return AngleKind.Radian;
    return angles.GroupBy(a => a.Kind).OrderByDescending(g => g.Count()).First().Key;
  }

  /// <summary>
  /// The intrinsic (arc length) mean: the angle on the circle whose summed squared arc distances
  /// to all angles is smallest. Stated in the most common unit of the angles.
  /// </summary>
  public static Angle IntrinsicMean(IList<Angle> angles)
  {
    int n = angles.Count;
    var values = angles.Select(a => a.Reduced.Radians).OrderBy(r => r).ToArray();
    double sum = values.Sum();

    double best = double.NaN;
    double bestCost = double.PositiveInfinity;
    // Every local minimum of the cost is the plain mean after lifting the j smallest angles by
    // a full turn, so only these n candidates need testing; distances are taken around the circle.
    for (int j = 0; j < n; j++)
    {
      double candidate = (sum + j * 2.0 * Math.PI) / n;
      double cost = 0.0;
      foreach (double value in values)
      {
        double d = Math.Abs(value - candidate) % (2.0 * Math.PI);
        d = Math.Min(d, 2.0 * Math.PI - d);
        cost += d * d;
      }
      if (cost < bestCost)
      {
        bestCost = cost;
        best = candidate;
      }
    }
    return MatchUnit(FromRadians(best).Reduced, MostCommonKind(angles.ToArray()));
  }

  /// <summary>
  /// The extrinsic mean: the direction of the mean of the points on the unit circle. Stated in the
  /// most common unit of the angles.
  /// </summary>
  public static Angle ExtrinsicMean(IList<Angle> angles)
  {
    double x = 0.0, y = 0.0;
    foreach (var angle in angles)
    {
      x += Math.Cos(angle.Radians);
      y += Math.Sin(angle.Radians);
    }
    return MatchUnit(FromRadians(Math.Atan2(y, x)).Reduced, MostCommonKind(angles.ToArray()));
  }
}
