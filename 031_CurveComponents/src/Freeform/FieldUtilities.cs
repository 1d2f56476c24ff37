using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace CurveComponents.Freeform
{
  /// <summary>
  /// Traces trajectories through a vector field.
  /// </summary>
  public static class FieldUtilities
  {
    /// <summary>Direction in which trajectories are traced from their seeds.</summary>
    public enum FieldLineDirection
    {
      /// <summary>Along the field.</summary>
      Forward,
      /// <summary>Against the field.</summary>
      Backward,
      /// <summary>Along the field from every other seed, against it from the rest.</summary>
      Alternating,
      /// <summary>Against and then along the field, joined at the seed.</summary>
      Both,
    }

    /// <summary>
    /// Traces one polyline per seed (at most maxCurves) with an adaptive Bogacki-Shampine
    /// integrator whose error per step is kept below absoluteError + relativeError * |position|.
    /// The field gives a context (0 valid; anything else ends the trajectory with that code as
    /// its reason, once steps down to stepSize cannot stay inside) and a vector. A trajectory stops when it comes within separation of an earlier
    /// one (unless ignoreSeparation), grows longer than maxLength, closes on its start or gets
    /// stuck. Unless linear, each step also gets its cubic Hermite midpoint. The reason codes are
    /// those of FieldTrajectories.TrajectoryStoppingReason. The hashes identify the solution and
    /// are not used here.
    /// </summary>
    public static Polyline[] ODEsolver(long? rootHash, long hashKey, Func<Point3d, (int, Vector3d)> field,
      IEnumerable<Point3d> seeds, double stepSize, double separation, double maxLength, int maxCurves,
      double absoluteError, double relativeError, bool ignoreSeparation, FieldLineDirection direction,
      bool unitise, bool linear, out int[] reasons)
    {
      var curves = new List<Polyline>();
      var codes = new List<int>();
      var grid = new Dictionary<(long, long, long), List<Point3d>>();
      bool separate = !ignoreSeparation && separation > 0.0;

      foreach (var seed in seeds)
      {
        if (curves.Count >= maxCurves) break;
        int reason;
        Polyline curve;
        if (separate && TooClose(grid, separation, seed))
        {
          curve = new Polyline { seed };
          reason = 8;
        }
        else if (direction == FieldLineDirection.Both)
        {
          curve = Trace(-1.0, out _);
          curve.Reverse();
          var forward = Trace(1.0, out reason);
          forward.RemoveAt(0);
          curve.AddRange(forward);
        }
        else
        {
          bool backward = direction == FieldLineDirection.Backward ||
                          direction == FieldLineDirection.Alternating && curves.Count % 2 == 1;
          curve = Trace(backward ? -1.0 : 1.0, out reason);
        }

        curves.Add(curve);
        codes.Add(reason);
        if (separate)
          foreach (var point in curve)
          {
            var key = Cell(point, separation);
            if (!grid.TryGetValue(key, out var list)) grid[key] = list = new List<Point3d>();
            list.Add(point);
          }

        Polyline Trace(double sign, out int stop)
        {
          var line = new Polyline { seed };
          var p = seed;
          double h = stepSize, length = 0.0;
          if (!Sample(p, sign, out var k1, out stop)) return line;

          for (int step = 0; step < 100000; step++)
          {
            if (!TryStep(p, k1, h, sign, out var next, out var k4, out double error, out stop))
            {
              // A step that samples outside the field is retried shorter, down to the first step size.
              if (h <= stepSize) return line;
              h = Math.Max(stepSize, 0.5 * h);
              continue;
            }

            double tolerance = absoluteError + relativeError * ((Vector3d)next).Length;
            if (error > tolerance)
            {
              h *= Math.Max(0.2, 0.9 * Math.Pow(tolerance / error, 1.0 / 3.0));
              if (h < 1e-12) { stop = 11; return line; }
              continue;
            }

            if (!linear)
              line.Add(0.5 * (p + next) + h / 8.0 * (k1 - k4));
            line.Add(next);
            length += p.DistanceTo(next);
            p = next;
            k1 = k4;

            if (separate && TooClose(grid, separation, p)) { stop = 8; return line; }
            if (length > maxLength) { stop = 3; return line; }
            if (length > 4.0 * h && p.DistanceTo(seed) < 0.5 * h)
            {
              line.Add(seed);
              stop = 9;
              return line;
            }

            h *= error > 0.0 ? Math.Min(5.0, 0.9 * Math.Pow(tolerance / error, 1.0 / 3.0)) : 5.0;
          }
          stop = 2;
          return line;
        }
      }

      reasons = codes.ToArray();
      return curves.ToArray();

      // One Bogacki-Shampine step: the third-order point and its distance to the second-order one.
      bool TryStep(Point3d p, Vector3d k1, double h, double sign, out Point3d next, out Vector3d k4, out double error, out int stop)
      {
        next = p;
        k4 = Vector3d.Zero;
        error = 0.0;
        if (!Sample(p + 0.5 * h * k1, sign, out var k2, out stop)) return false;
        if (!Sample(p + 0.75 * h * k2, sign, out var k3, out stop)) return false;
        next = p + h * (2.0 / 9.0 * k1 + 1.0 / 3.0 * k2 + 4.0 / 9.0 * k3);
        if (!Sample(next, sign, out k4, out stop)) return false;
        error = next.DistanceTo(p + h * (7.0 / 24.0 * k1 + 0.25 * k2 + 1.0 / 3.0 * k3 + 0.125 * k4));
        return true;
      }

      bool Sample(Point3d point, double sign, out Vector3d vector, out int stop)
      {
        var (context, v) = field(point);
        vector = Vector3d.Zero;
        stop = context;
        if (context != 0) return false;
        if (!v.IsValid || v.IsTiny()) { stop = 11; return false; }
        if (unitise) v.Unitize();
        vector = sign * v;
        return true;
      }
    }

    private static (long, long, long) Cell(Point3d point, double size)
      => ((long)Math.Floor(point.X / size), (long)Math.Floor(point.Y / size), (long)Math.Floor(point.Z / size));

    private static bool TooClose(Dictionary<(long, long, long), List<Point3d>> grid, double separation, Point3d point)
    {
      var (x, y, z) = Cell(point, separation);
      for (long i = x - 1; i <= x + 1; i++)
        for (long j = y - 1; j <= y + 1; j++)
          for (long k = z - 1; k <= z + 1; k++)
            if (grid.TryGetValue((i, j, k), out var list))
              foreach (var other in list)
                if (other.DistanceTo(point) < separation)
                  return true;
      return false;
    }
  }
}
