using System;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using GrasshopperIO;
using MathNet.Numerics.LinearAlgebra;
using Rhino.Geometry;
using Color = Eto.Drawing.Color;

namespace Grasshopper2
{
  public static partial class Maths
  {
    #region pseudo random
    /// <summary>
    /// Pseudo random number generator algorithms.
    /// </summary>
    public enum Engine
    {
      Xoshiro256
    }

    public static class PseudoRandom
    {
      /// <summary>
      /// A seeded generator of the given algorithm. Equal seeds give equal sequences.
      /// </summary>
      public static System.Random CreateRandomEngine(Engine algorithm, int seed)
      {
        switch (algorithm)
        {
          case Engine.Xoshiro256: return new Xoshiro256(seed);
          default: throw new ArgumentOutOfRangeException(nameof(algorithm));
        }
      }

      public static string FormatEngineAlgorithm(Engine algorithm) => algorithm.ToString();

      public static bool ParseEngineAlgorithm(string name, out Engine algorithm) =>
        Enum.TryParse(name?.Trim(), true, out algorithm) && Enum.IsDefined(algorithm);

      /// <summary>
      /// Points spread evenly over the unit disc along the golden-angle spiral.
      /// </summary>
      public static void FibonacciUnitDisc(int count, out double[] x, out double[] y)
      {
        x = new double[count];
        y = new double[count];
        double golden = Math.PI * (3.0 - Math.Sqrt(5.0));
        for (int i = 0; i < count; i++)
        {
          double r = Math.Sqrt((i + 0.5) / count);
          double a = i * golden;
          x[i] = r * Math.Cos(a);
          y[i] = r * Math.Sin(a);
        }
      }

      /// <summary>
      /// Points spread evenly over the unit sphere along the Fibonacci lattice.
      /// </summary>
      public static void FibonacciUnitSphere(int count, out double[] x, out double[] y, out double[] z)
      {
        x = new double[count];
        y = new double[count];
        z = new double[count];
        double golden = Math.PI * (3.0 - Math.Sqrt(5.0));
        for (int i = 0; i < count; i++)
        {
          double h = 1.0 - 2.0 * (i + 0.5) / count;
          double r = Math.Sqrt(1.0 - h * h);
          double a = i * golden;
          x[i] = r * Math.Cos(a);
          y[i] = r * Math.Sin(a);
          z[i] = h;
        }
      }

      /// <summary>
      /// Points spread evenly over the upper half (z &gt; 0) of the unit sphere along the Fibonacci
      /// lattice.
      /// </summary>
      public static void FibonacciHalfSphere(int count, out double[] x, out double[] y, out double[] z)
      {
        x = new double[count];
        y = new double[count];
        z = new double[count];
        double golden = Math.PI * (3.0 - Math.Sqrt(5.0));
        for (int i = 0; i < count; i++)
        {
          double h = 1.0 - (i + 0.5) / count;
          double r = Math.Sqrt(1.0 - h * h);
          double a = i * golden;
          x[i] = r * Math.Cos(a);
          y[i] = r * Math.Sin(a);
          z[i] = h;
        }
      }

      /// <summary>
      /// Low-discrepancy points in the unit cube: the Halton sequence in bases 2, 3 and 5, whose
      /// first coordinate is the van der Corput sequence.
      /// </summary>
      public static void VanDerCorputUnitCube(int count, out double[] x, out double[] y, out double[] z)
      {
        x = new double[count];
        y = new double[count];
        z = new double[count];
        for (int i = 0; i < count; i++)
        {
          x[i] = RadicalInverse(i + 1, 2);
          y[i] = RadicalInverse(i + 1, 3);
          z[i] = RadicalInverse(i + 1, 5);
        }
      }

      /// <summary>
      /// Points spread evenly over the unit square: x steps evenly, y follows the golden ratio.
      /// </summary>
      public static void FibonacciUnitSquare(int count, out double[] x, out double[] y)
      {
        count = Math.Max(count, 0);
        x = new double[count];
        y = new double[count];
        double inverseGolden = (Math.Sqrt(5.0) - 1.0) / 2.0;
        for (int i = 0; i < count; i++)
        {
          x[i] = (i + 0.5) / count;
          y[i] = (i * inverseGolden) % 1.0;
        }
      }

      /// <summary>
      /// Low-discrepancy points in the unit square: the Halton sequence in bases 2 and 3, whose
      /// first coordinate is the van der Corput sequence.
      /// </summary>
      public static void VanDerCorputUnitSquare(int count, out double[] x, out double[] y)
      {
        count = Math.Max(count, 0);
        x = new double[count];
        y = new double[count];
        for (int i = 0; i < count; i++)
        {
          x[i] = RadicalInverse(i + 1, 2);
          y[i] = RadicalInverse(i + 1, 3);
        }
      }

      #region dilation
      /// <summary>
      /// Keeps count points inside the rectangle (only X and Y are tested). The set is first scaled
      /// away from the base point by the smallest factor, at least 1, that leaves no more than count
      /// points inside; points outside are dropped. Fewer points remain if fewer were inside.
      /// </summary>
      public static void DilatePointsWithinRectangle(ref Point3d[] points, int count, Interval x, Interval y, Point3d basePoint)
      {
        Dilate(ref points, count, basePoint, (b, d) =>
        {
          double lo = double.NegativeInfinity, hi = double.PositiveInfinity;
          Slab(b.X, d.X, x, ref lo, ref hi);
          Slab(b.Y, d.Y, y, ref lo, ref hi);
          return (lo, hi);
        });
      }

      /// <summary>
      /// As <see cref="DilatePointsWithinRectangle"/>, for a box.
      /// </summary>
      public static void DilatePointsWithinBox(ref Point3d[] points, int count, Interval x, Interval y, Interval z, Point3d basePoint)
      {
        Dilate(ref points, count, basePoint, (b, d) =>
        {
          double lo = double.NegativeInfinity, hi = double.PositiveInfinity;
          Slab(b.X, d.X, x, ref lo, ref hi);
          Slab(b.Y, d.Y, y, ref lo, ref hi);
          Slab(b.Z, d.Z, z, ref lo, ref hi);
          return (lo, hi);
        });
      }

      /// <summary>
      /// As <see cref="DilatePointsWithinRectangle"/>, for a disc around the centre, which is also
      /// the base point.
      /// </summary>
      public static void DilatePointsWithinCircle(ref Point3d[] points, int count, Point3d centre, double radius)
      {
        DilatePointsWithinSphere(ref points, count, centre, radius);
      }

      /// <summary>
      /// As <see cref="DilatePointsWithinRectangle"/>, for a ball around the centre, which is also
      /// the base point.
      /// </summary>
      public static void DilatePointsWithinSphere(ref Point3d[] points, int count, Point3d centre, double radius)
      {
        Dilate(ref points, count, centre, (b, d) =>
        {
          double a = d * d;
          if (a == 0.0) return (double.NegativeInfinity, double.PositiveInfinity);
          double reach = radius / Math.Sqrt(a);
          return (-reach, reach);
        });
      }

      private static void Dilate(ref Point3d[] points, int count, Point3d basePoint, Func<Point3d, Vector3d, (double lo, double hi)> span)
      {
        // Each point stays inside while the factor lies in its span; only points inside at factor 1
        // are kept, and the largest factor that still leaves count of them inside is applied.
        var inside = new List<(double reach, Point3d point)>();
        foreach (var point in points)
        {
          var (lo, hi) = span(basePoint, point - basePoint);
          if (lo <= 1.0 && hi >= 1.0)
            inside.Add((hi, point));
        }

        double factor = 1.0;
        count = Math.Max(count, 0);
        if (inside.Count > count)
        {
          inside.Sort((a, b) => b.reach.CompareTo(a.reach));
          if (count > 0) factor = inside[count - 1].reach;
          inside.RemoveRange(count, inside.Count - count);
        }

        var result = new Point3d[inside.Count];
        for (int i = 0; i < result.Length; i++)
          result[i] = basePoint + factor * (inside[i].point - basePoint);
        points = result;
      }

      private static void Slab(double b, double d, Interval range, ref double lo, ref double hi)
      {
        if (d == 0.0)
        {
          if (b < range.Min || b > range.Max)
          {
            lo = double.PositiveInfinity;
            hi = double.NegativeInfinity;
          }
          return;
        }
        double t0 = (range.Min - b) / d;
        double t1 = (range.Max - b) / d;
        lo = Math.Max(lo, Math.Min(t0, t1));
        hi = Math.Min(hi, Math.Max(t0, t1));
      }
      #endregion

      #region circle packings
      /// <summary>
      /// Circles around the points of a Fibonacci disc, each as large as its nearest neighbour and
      /// the disc edge allow.
      /// </summary>
      public static Circle[] CirclesOnDiscFibonacci(Circle disc, int count, CancellationToken token)
      {
        FibonacciUnitDisc(count, out double[] x, out double[] y);
        var circles = new List<(Point2d centre, double radius)>(count);
        for (int i = 0; i < count; i++)
        {
          if (token.IsCancellationRequested) return Array.Empty<Circle>();
          var p = new Point2d(x[i], y[i]);
          double radius = 1.0 - p.DistanceTo(Point2d.Origin);
          for (int j = 0; j < count; j++)
            if (j != i)
              radius = Math.Min(radius, 0.5 * p.DistanceTo(new Point2d(x[j], y[j])));
          circles.Add((p, Math.Max(radius, 0.0)));
        }
        return ToDisc(disc, circles);
      }

      /// <summary>
      /// Equal circles in concentric rings around a central circle.
      /// </summary>
      public static Circle[] CirclesOnDiscStacked(Circle disc, int count, CancellationToken token)
      {
        return PackDisc(disc, count, token, s =>
        {
          var circles = new List<(Point2d, double)>();
          if (s <= 1.0) circles.Add((Point2d.Origin, s));
          for (int k = 1; 2 * k * s + s <= 1.0; k++)
          {
            int m = (int)Math.Floor(Math.PI / Math.Asin(1.0 / (2.0 * k)));
            for (int i = 0; i < m; i++)
            {
              double a = 2.0 * Math.PI * i / m;
              circles.Add((new Point2d(2 * k * s * Math.Cos(a), 2 * k * s * Math.Sin(a)), s));
            }
          }
          return circles;
        });
      }

      /// <summary>
      /// Equal circles on a square grid.
      /// </summary>
      public static Circle[] CirclesOnDiscSquare(Circle disc, int count, CancellationToken token)
      {
        return PackDisc(disc, count, token, s => Lattice(s, 2 * s, 2 * s, 0.0, 0.0));
      }

      /// <summary>
      /// Equal circles on a hexagonal grid.
      /// </summary>
      public static Circle[] CirclesOnDiscHexagonal(Circle disc, int count, CancellationToken token)
      {
        return PackDisc(disc, count, token, s => Lattice(s, 2 * s, Math.Sqrt(3.0) * s, s, 0.0));
      }

      /// <summary>
      /// Circles of the octagon and square tiling: equal circles on a square grid with smaller
      /// circles in the gaps between them.
      /// </summary>
      public static Circle[] CirclesOnDiscOctagonal(Circle disc, int count, CancellationToken token)
      {
        return PackDisc(disc, count, token, s =>
        {
          var circles = Lattice(s, 2 * s, 2 * s, 0.0, 0.0);
          circles.AddRange(Lattice(s * (Math.Sqrt(2.0) - 1.0), 2 * s, 2 * s, 0.0, s));
          return circles;
        });
      }

      /// <summary>
      /// Circles of a radius on a grid centred at the origin that lie in the unit disc. Odd rows are
      /// shifted by the row offset; the grid is shifted by the shift along both axes.
      /// </summary>
      private static List<(Point2d, double)> Lattice(double radius, double dx, double dy, double rowOffset, double shift)
      {
        var circles = new List<(Point2d, double)>();
        int rows = (int)Math.Ceiling(1.0 / dy) + 1;
        int columns = (int)Math.Ceiling(1.0 / dx) + 1;
        for (int j = -rows; j <= rows; j++)
          for (int i = -columns; i <= columns; i++)
          {
            var p = new Point2d(i * dx + shift + ((j & 1) == 1 ? rowOffset : 0.0), j * dy + shift);
            if (p.DistanceTo(Point2d.Origin) + radius <= 1.0)
              circles.Add((p, radius));
          }
        return circles;
      }

      /// <summary>
      /// Finds by bisection the largest circle size at which the layout still holds the count of
      /// circles in the unit disc, and keeps the count circles nearest the centre.
      /// </summary>
      private static Circle[] PackDisc(Circle disc, int count, CancellationToken token, Func<double, List<(Point2d centre, double radius)>> layout)
      {
        if (count <= 0) return Array.Empty<Circle>();
        double lo = 0.2 / Math.Sqrt(count), hi = 1.0;
        for (int i = 0; i < 50; i++)
        {
          if (token.IsCancellationRequested) return Array.Empty<Circle>();
          double mid = 0.5 * (lo + hi);
          if (layout(mid).Count >= count) lo = mid;
          else hi = mid;
        }
        var circles = layout(lo);
        circles.Sort((a, b) => a.centre.DistanceTo(Point2d.Origin).CompareTo(b.centre.DistanceTo(Point2d.Origin)));
        if (circles.Count > count) circles.RemoveRange(count, circles.Count - count);
        return ToDisc(disc, circles);
      }

      private static Circle[] ToDisc(Circle disc, List<(Point2d centre, double radius)> circles)
      {
        var plane = disc.Plane;
        double r = disc.Radius;
        var result = new Circle[circles.Count];
        for (int i = 0; i < result.Length; i++)
        {
          var (c, radius) = circles[i];
          var local = new Plane(plane.PointAt(c.X * r, c.Y * r), plane.XAxis, plane.YAxis);
          result[i] = new Circle(local, radius * r);
        }
        return result;
      }

      /// <summary>
      /// Circles on a sphere around the origin, one around each given direction, as large as the
      /// nearest other direction allows.
      /// </summary>
      public static Circle[] CirclesOnSphericalPoints(double[] x, double[] y, double[] z, CancellationToken token, double radius = 1.0)
      {
        int n = x.Length;
        var directions = new Vector3d[n];
        for (int i = 0; i < n; i++)
        {
          directions[i] = new Vector3d(x[i], y[i], z[i]);
          directions[i].Unitize();
        }

        var circles = new Circle[n];
        for (int i = 0; i < n; i++)
        {
          if (token.IsCancellationRequested) return Array.Empty<Circle>();
          double angle = Math.PI;
          for (int j = 0; j < n; j++)
            if (j != i)
              angle = Math.Min(angle, Math.Acos(Math.Max(-1.0, Math.Min(1.0, directions[i] * directions[j]))));
          double half = 0.5 * angle;
          var plane = new Plane(Point3d.Origin + directions[i] * (radius * Math.Cos(half)), directions[i]);
          circles[i] = new Circle(plane, radius * Math.Sin(half));
        }
        return circles;
      }
      #endregion

      #region poisson
      /// <summary>
      /// The rectangle and the minimum distance of a Poisson disc sampling.
      /// </summary>
      public sealed class PoissonSetup
      {
        public PoissonSetup(Point2d min, Point2d max, double radius)
        {
          Min = new Point2d(Math.Min(min.X, max.X), Math.Min(min.Y, max.Y));
          Max = new Point2d(Math.Max(min.X, max.X), Math.Max(min.Y, max.Y));
          Radius = radius;
        }

        public Point2d Min { get; }
        public Point2d Max { get; }
        public double Radius { get; }
        public CancellationToken Token { get; set; }
      }

      /// <summary>
      /// Poisson disc sampling of the rectangle (Bridson): no two points closer than the radius,
      /// which the optional function gives per candidate point instead of the setup.
      /// </summary>
      public static Point2d[] Poisson2D(System.Random random, PoissonSetup setup, Func<Point2d, double> radius = null)
      {
        const int attempts = 30;
        double cell = setup.Radius;
        if (!(cell > 0.0) || double.IsInfinity(cell)) return Array.Empty<Point2d>();
        double RadiusAt(Point2d p) => radius is null ? setup.Radius : radius(p);

        var points = new List<Point2d>();
        var grid = new Dictionary<(long, long), List<int>>();
        (long, long) Key(Point2d p) => ((long)Math.Floor((p.X - setup.Min.X) / cell), (long)Math.Floor((p.Y - setup.Min.Y) / cell));

        bool Fits(Point2d p, double r)
        {
          if (p.X < setup.Min.X || p.X > setup.Max.X || p.Y < setup.Min.Y || p.Y > setup.Max.Y) return false;
          var (kx, ky) = Key(p);
          long reach = (long)Math.Ceiling(r / cell);
          for (long i = kx - reach; i <= kx + reach; i++)
            for (long j = ky - reach; j <= ky + reach; j++)
              if (grid.TryGetValue((i, j), out var list))
                foreach (int k in list)
                  if (points[k].DistanceTo(p) < r)
                    return false;
          return true;
        }

        void Add(Point2d p)
        {
          var key = Key(p);
          if (!grid.TryGetValue(key, out var list)) grid[key] = list = new List<int>();
          list.Add(points.Count);
          points.Add(p);
        }

        var active = new List<int>();
        for (int i = 0; i < attempts && points.Count == 0; i++)
        {
          var first = new Point2d(setup.Min.X + random.NextDouble() * (setup.Max.X - setup.Min.X),
                                  setup.Min.Y + random.NextDouble() * (setup.Max.Y - setup.Min.Y));
          if (RadiusAt(first) > 0.0)
          {
            Add(first);
            active.Add(0);
          }
        }

        while (active.Count > 0)
        {
          if (setup.Token.IsCancellationRequested) break;
          int a = random.Next(active.Count);
          var centre = points[active[a]];
          double r = RadiusAt(centre);
          bool found = false;
          for (int i = 0; i < attempts; i++)
          {
            double angle = random.NextDouble() * 2.0 * Math.PI;
            double distance = r * (1.0 + random.NextDouble());
            var candidate = new Point2d(centre.X + distance * Math.Cos(angle), centre.Y + distance * Math.Sin(angle));
            double rc = RadiusAt(candidate);
            if (!(rc > 0.0) || !Fits(candidate, rc)) continue;
            active.Add(points.Count);
            Add(candidate);
            found = true;
            break;
          }
          if (!found) active.RemoveAt(a);
        }
        return points.ToArray();
      }
      #endregion

      private static double RadicalInverse(int n, int radix)
      {
        double result = 0.0, f = 1.0 / radix;
        while (n > 0)
        {
          result += f * (n % radix);
          n /= radix;
          f /= radix;
        }
        return result;
      }
    }

    /// <summary>
    /// The xoshiro256** generator, seeded through splitmix64.
    /// </summary>
    private sealed class Xoshiro256 : System.Random
    {
      private ulong _s0, _s1, _s2, _s3;

      public Xoshiro256(int seed)
      {
        ulong x = unchecked((ulong)seed);
        _s0 = SplitMix(ref x);
        _s1 = SplitMix(ref x);
        _s2 = SplitMix(ref x);
        _s3 = SplitMix(ref x);
      }

      private static ulong SplitMix(ref ulong x)
      {
        ulong z = unchecked(x += 0x9E3779B97F4A7C15UL);
        z = unchecked((z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL);
        z = unchecked((z ^ (z >> 27)) * 0x94D049BB133111EBUL);
        return z ^ (z >> 31);
      }

      private static ulong Rotl(ulong x, int k) => (x << k) | (x >> (64 - k));

      private ulong NextUInt64()
      {
        ulong result = unchecked(Rotl(_s1 * 5, 7) * 9);
        ulong t = _s1 << 17;
        _s2 ^= _s0;
        _s3 ^= _s1;
        _s1 ^= _s2;
        _s0 ^= _s3;
        _s2 ^= t;
        _s3 = Rotl(_s3, 45);
        return result;
      }

      protected override double Sample() => (NextUInt64() >> 11) * (1.0 / (1UL << 53));
      public override double NextDouble() => Sample();
      public override int Next() => (int)(NextUInt64() >> 33);
      public override int Next(int maxValue)
      {
        if (maxValue < 0) throw new ArgumentOutOfRangeException(nameof(maxValue));
        return (int)(Sample() * maxValue);
      }
      public override int Next(int minValue, int maxValue)
      {
        if (minValue > maxValue) throw new ArgumentOutOfRangeException(nameof(minValue));
        return (int)(minValue + (long)(Sample() * ((long)maxValue - minValue)));
      }
      public override long NextInt64() => (long)(NextUInt64() >> 1);
      public override void NextBytes(byte[] buffer)
      {
        for (int i = 0; i < buffer.Length; i++)
          buffer[i] = (byte)(NextUInt64() >> 56);
      }
      public override void NextBytes(Span<byte> buffer)
      {
        for (int i = 0; i < buffer.Length; i++)
          buffer[i] = (byte)(NextUInt64() >> 56);
      }
    }
    #endregion

    #region maps
    public static class Maps
    {
      /// <summary>
      /// The point of a Hilbert curve of the given depth at parameter t (0 to 1) in the unit square.
      /// </summary>
      public static Point2d HilbertParameterToUnitSquare(int depth, double t)
      {
        depth = Math.Max(depth, 1);
        long side = 1L << depth;
        long cells = side * side;
        double s = Clip(t, 0.0, 1.0) * (cells - 1);
        long d = (long)Math.Floor(s);
        double f = s - d;

        Point2d a = HilbertCell(side, d);
        Point2d b = d + 1 < cells ? HilbertCell(side, d + 1) : a;
        double x = a.X + f * (b.X - a.X);
        double y = a.Y + f * (b.Y - a.Y);
        // Cell centres, scaled into the unit square.
        return new Point2d((x + 0.5) / side, (y + 0.5) / side);
      }

      private static Point2d HilbertCell(long side, long d)
      {
        long x = 0, y = 0, t = d;
        for (long s = 1; s < side; s *= 2)
        {
          long rx = 1 & (t / 2);
          long ry = 1 & (t ^ rx);
          if (ry == 0)
          {
            if (rx == 1)
            {
              x = s - 1 - x;
              y = s - 1 - y;
            }
            (x, y) = (y, x);
          }
          x += s * rx;
          y += s * ry;
          t /= 4;
        }
        return new Point2d(x, y);
      }

      /// <summary>
      /// Converts trilinear coordinates (distances to the sides) into unnormalised barycentric
      /// weights, by multiplying each with the length of the side opposite its corner.
      /// </summary>
      public static void TrilinearToBarycentric(Point3d A, Point3d B, Point3d C, double u, double v, double w, out double a, out double b, out double c)
      {
        a = u * B.DistanceTo(C);
        b = v * C.DistanceTo(A);
        c = w * A.DistanceTo(B);
      }

      public static void BarycentricToCartesian(double a, double b, double c, Point3d A, Point3d B, Point3d C, out Point3d point)
      {
        point = new Point3d(
          a * A.X + b * B.X + c * C.X,
          a * A.Y + b * B.Y + c * C.Y,
          a * A.Z + b * B.Z + c * C.Z);
      }

      /// <summary>
      /// The barycentric weights of the point projected onto the plane of the triangle. A
      /// degenerate triangle gives NaN weights.
      /// </summary>
      public static void CartesianToBarycentric(Point3d point, Point3d A, Point3d B, Point3d C, out double a, out double b, out double c)
      {
        Vector3d v0 = B - A, v1 = C - A, v2 = point - A;
        double d00 = v0 * v0, d01 = v0 * v1, d11 = v1 * v1, d20 = v2 * v0, d21 = v2 * v1;
        double denominator = d00 * d11 - d01 * d01;
        if (denominator == 0.0)
        {
          a = b = c = double.NaN;
          return;
        }
        b = (d11 * d20 - d01 * d21) / denominator;
        c = (d00 * d21 - d01 * d20) / denominator;
        a = 1.0 - b - c;
      }
    }
    #endregion

    #region colour distances
    /// <summary>
    /// Ways to measure how different two colours look.
    /// </summary>
    public enum ColourMetric
    {
      /// <summary>Straight-line distance in the standard RGB cube.</summary>
      RgbStandard,
      /// <summary>Distance in the HSP cylinder, scaled to 0 to 1.</summary>
      HspNormalised,
      /// <summary>Distance in the sinusoidal colour solid.</summary>
      Sinusoidal,
      /// <summary>The CIE ΔE2000 colour difference of the L*a*b* coordinates.</summary>
      CieDeltaE2000
    }

    public static double Distance(ColourMetric metric, Color a, Color b)
    {
      double ax, ay, az, bx, by, bz;
      switch (metric)
      {
        case ColourMetric.RgbStandard:
          a.Rgb_CubeStandard(out ax, out ay, out az);
          b.Rgb_CubeStandard(out bx, out by, out bz);
          return Euclid(ax - bx, ay - by, az - bz);
        case ColourMetric.HspNormalised:
          a.Rgb_CylinderHsp(out ax, out ay, out az);
          b.Rgb_CylinderHsp(out bx, out by, out bz);
          // The cylinder has radius 1 and height 2, so no two points lie further apart than √8.
          return Euclid(ax - bx, ay - by, az - bz) / Math.Sqrt(8.0);
        case ColourMetric.Sinusoidal:
          a.Rgb_Sinusoidal(out ax, out ay, out az);
          b.Rgb_Sinusoidal(out bx, out by, out bz);
          return Euclid(ax - bx, ay - by, az - bz);
        case ColourMetric.CieDeltaE2000:
          var la = Colour.FromEto(a).WithSpace(Space.Lab);
          var lb = Colour.FromEto(b).WithSpace(Space.Lab);
          return DeltaE2000(la[0], la[1], la[2], lb[0], lb[1], lb[2]);
        default:
          throw new ArgumentOutOfRangeException(nameof(metric));
      }
    }

    private static double Euclid(double x, double y, double z) => Math.Sqrt(x * x + y * y + z * z);

    /// <summary>
    /// The CIEDE2000 difference of two L*a*b* colours, with unit weights.
    /// </summary>
    private static double DeltaE2000(double l1, double a1, double b1, double l2, double a2, double b2)
    {
      const double deg = Math.PI / 180.0;
      double c1 = Math.Sqrt(a1 * a1 + b1 * b1);
      double c2 = Math.Sqrt(a2 * a2 + b2 * b2);
      double cBar = 0.5 * (c1 + c2);
      double cBar7 = Math.Pow(cBar, 7);
      double g = 0.5 * (1.0 - Math.Sqrt(cBar7 / (cBar7 + Math.Pow(25.0, 7))));
      double a1p = (1.0 + g) * a1, a2p = (1.0 + g) * a2;
      double c1p = Math.Sqrt(a1p * a1p + b1 * b1), c2p = Math.Sqrt(a2p * a2p + b2 * b2);
      double h1p = c1p == 0 ? 0 : Wrap(Math.Atan2(b1, a1p) / deg, 0.0, 360.0);
      double h2p = c2p == 0 ? 0 : Wrap(Math.Atan2(b2, a2p) / deg, 0.0, 360.0);

      double dLp = l2 - l1;
      double dCp = c2p - c1p;
      double dhp = 0.0;
      if (c1p * c2p != 0)
      {
        dhp = h2p - h1p;
        if (dhp > 180) dhp -= 360;
        else if (dhp < -180) dhp += 360;
      }
      double dHp = 2.0 * Math.Sqrt(c1p * c2p) * Math.Sin(0.5 * dhp * deg);

      double lBarP = 0.5 * (l1 + l2);
      double cBarP = 0.5 * (c1p + c2p);
      double hBarP = h1p + h2p;
      if (c1p * c2p != 0)
      {
        if (Math.Abs(h1p - h2p) <= 180) hBarP *= 0.5;
        else if (h1p + h2p < 360) hBarP = 0.5 * (h1p + h2p + 360);
        else hBarP = 0.5 * (h1p + h2p - 360);
      }

      double t = 1 - 0.17 * Math.Cos((hBarP - 30) * deg) + 0.24 * Math.Cos(2 * hBarP * deg)
               + 0.32 * Math.Cos((3 * hBarP + 6) * deg) - 0.20 * Math.Cos((4 * hBarP - 63) * deg);
      double dTheta = 30 * Math.Exp(-Math.Pow((hBarP - 275) / 25, 2));
      double cBarP7 = Math.Pow(cBarP, 7);
      double rc = 2 * Math.Sqrt(cBarP7 / (cBarP7 + Math.Pow(25.0, 7)));
      double l50 = (lBarP - 50) * (lBarP - 50);
      double sl = 1 + 0.015 * l50 / Math.Sqrt(20 + l50);
      double sc = 1 + 0.045 * cBarP;
      double sh = 1 + 0.015 * cBarP * t;
      double rt = -Math.Sin(2 * dTheta * deg) * rc;

      double fl = dLp / sl, fc = dCp / sc, fh = dHp / sh;
      return Math.Sqrt(fl * fl + fc * fc + fh * fh + rt * fc * fh);
    }
    #endregion

    #region scattered data interpolation
    /// <summary>
    /// Thin plate spline through values at planar points: Σ wᵢ φ(|p - pᵢ|) + c₀ + c₁x + c₂y,
    /// with φ(r) = r² ln r.
    /// </summary>
    [IoId("00000000-5a1e-4c3b-9d0e-2f7a6b1c8d41")]
    public sealed class ThinPlate2D : IStorable
    {
      private readonly double[] _x, _y, _weights;

      public ThinPlate2D(Point2d[] points, double[] values)
      {
        if (points.Length != values.Length) throw new ArgumentException("There must be as many values as points.");
        _x = new double[points.Length];
        _y = new double[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
          _x[i] = points[i].X;
          _y[i] = points[i].Y;
        }
        _weights = Solve(points.Length, 3, values, (i, j) => Kernel(_x[i] - _x[j], _y[i] - _y[j]),
          (i, k) => k == 0 ? 1.0 : k == 1 ? _x[i] : _y[i]);
      }

      public ThinPlate2D(IReader reader)
      {
        _x = reader.Number64Array("X");
        _y = reader.Number64Array("Y");
        _weights = reader.Number64Array("Weights");
      }

      public void Store(IWriter writer)
      {
        writer.Number64Array("X", _x);
        writer.Number64Array("Y", _y);
        writer.Number64Array("Weights", _weights);
      }

      private static double Kernel(double dx, double dy)
      {
        double r2 = dx * dx + dy * dy;
        return r2 == 0.0 ? 0.0 : 0.5 * r2 * Math.Log(r2);
      }

      public double Interpolate(Point2d point)
      {
        int n = _x.Length;
        double sum = _weights[n] + _weights[n + 1] * point.X + _weights[n + 2] * point.Y;
        for (int i = 0; i < n; i++)
          sum += _weights[i] * Kernel(point.X - _x[i], point.Y - _y[i]);
        return sum;
      }
    }

    /// <summary>
    /// Polyharmonic spline through values at spatial points: Σ wᵢ |p - pᵢ| + c₀ + c₁x + c₂y + c₃z,
    /// the thin plate spline of three dimensions.
    /// </summary>
    [IoId("00000000-7c2d-4e8f-a1b3-5d9e0f4a6c72")]
    public sealed class ThinPlate3D : IStorable
    {
      private readonly double[] _x, _y, _z, _weights;

      public ThinPlate3D(Point3d[] points, double[] values)
      {
        if (points.Length != values.Length) throw new ArgumentException("There must be as many values as points.");
        _x = new double[points.Length];
        _y = new double[points.Length];
        _z = new double[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
          _x[i] = points[i].X;
          _y[i] = points[i].Y;
          _z[i] = points[i].Z;
        }
        _weights = Solve(points.Length, 4, values, (i, j) => Kernel(_x[i] - _x[j], _y[i] - _y[j], _z[i] - _z[j]),
          (i, k) => k == 0 ? 1.0 : k == 1 ? _x[i] : k == 2 ? _y[i] : _z[i]);
      }

      public ThinPlate3D(IReader reader)
      {
        _x = reader.Number64Array("X");
        _y = reader.Number64Array("Y");
        _z = reader.Number64Array("Z");
        _weights = reader.Number64Array("Weights");
      }

      public void Store(IWriter writer)
      {
        writer.Number64Array("X", _x);
        writer.Number64Array("Y", _y);
        writer.Number64Array("Z", _z);
        writer.Number64Array("Weights", _weights);
      }

      private static double Kernel(double dx, double dy, double dz) => Math.Sqrt(dx * dx + dy * dy + dz * dz);

      public double Interpolate(Point3d point)
      {
        int n = _x.Length;
        double sum = _weights[n] + _weights[n + 1] * point.X + _weights[n + 2] * point.Y + _weights[n + 3] * point.Z;
        for (int i = 0; i < n; i++)
          sum += _weights[i] * Kernel(point.X - _x[i], point.Y - _y[i], point.Z - _z[i]);
        return sum;
      }
    }

    /// <summary>
    /// Solves the radial basis system [K P; Pᵀ 0] [w; c] = [v; 0] for n points and m polynomial
    /// terms, by least squares so that coincident or collinear points still give an answer.
    /// </summary>
    private static double[] Solve(int n, int m, double[] values, Func<int, int, double> kernel, Func<int, int, double> polynomial)
    {
      var a = Matrix<double>.Build.Dense(n + m, n + m);
      var b = Vector<double>.Build.Dense(n + m);
      for (int i = 0; i < n; i++)
      {
        for (int j = 0; j < n; j++)
          a[i, j] = kernel(i, j);
        for (int k = 0; k < m; k++)
        {
          a[i, n + k] = polynomial(i, k);
          a[n + k, i] = polynomial(i, k);
        }
        b[i] = values[i];
      }
      return a.Svd().Solve(b).ToArray();
    }
    #endregion
  }
}
