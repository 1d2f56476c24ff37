// Stand-in for the host SDK: Rhino.Geometry.Point3d (a point in 3D, double precision).
using System;
using System.Globalization;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Point3d : IEquatable<Point3d>, IComparable<Point3d>, IComparable
  {
    double m_x, m_y, m_z;

    public Point3d(double x, double y, double z) { m_x = x; m_y = y; m_z = z; }
    public Point3d(Vector3d vector) : this(vector.X, vector.Y, vector.Z) { }
    public Point3d(Point3f point) : this(point.X, point.Y, point.Z) { }
    public Point3d(Point3d point) : this(point.X, point.Y, point.Z) { }
    public Point3d(Point4d point)
    {
      double w = (point.W != 1.0 && point.W != 0.0) ? 1.0 / point.W : 1.0;
      m_x = point.X * w; m_y = point.Y * w; m_z = point.Z * w;
    }

    public static Point3d Origin => new Point3d(0, 0, 0);
    public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

    public double X { get => m_x; set => m_x = value; }
    public double Y { get => m_y; set => m_y = value; }
    public double Z { get => m_z; set => m_z = value; }

    public double this[int index]
    {
      get
      {
        switch (index) { case 0: return m_x; case 1: return m_y; case 2: return m_z; }
        throw new IndexOutOfRangeException();
      }
      set
      {
        switch (index) { case 0: m_x = value; break; case 1: m_y = value; break; case 2: m_z = value; break; default: throw new IndexOutOfRangeException(); }
      }
    }

    public bool IsValid => RhinoMath.IsValidDouble(m_x) && RhinoMath.IsValidDouble(m_y) && RhinoMath.IsValidDouble(m_z);

    public double DistanceTo(Point3d other) => Math.Sqrt(DistanceToSquared(other));
    public double DistanceToSquared(Point3d other)
    {
      double dx = other.m_x - m_x, dy = other.m_y - m_y, dz = other.m_z - m_z;
      return dx * dx + dy * dy + dz * dz;
    }

    public void Transform(Transform xform)
    {
      double w = xform.M30 * m_x + xform.M31 * m_y + xform.M32 * m_z + xform.M33;
      if (w != 0.0) w = 1.0 / w;
      double x = w * (xform.M00 * m_x + xform.M01 * m_y + xform.M02 * m_z + xform.M03);
      double y = w * (xform.M10 * m_x + xform.M11 * m_y + xform.M12 * m_z + xform.M13);
      double z = w * (xform.M20 * m_x + xform.M21 * m_y + xform.M22 * m_z + xform.M23);
      m_x = x; m_y = y; m_z = z;
    }

    public static Point3d Add(Point3d point, Vector3d vector) => point + vector;
    public static Vector3d Subtract(Point3d point1, Point3d point2) => point1 - point2;
    public static Point3d Subtract(Point3d point, Vector3d vector) => point - vector;
    public static Point3d Multiply(Point3d point, double t) => point * t;
    public static Point3d Divide(Point3d point, double t) => point / t;

    public static Point3d operator +(Point3d point, Vector3d vector) => new Point3d(point.m_x + vector.X, point.m_y + vector.Y, point.m_z + vector.Z);
    public static Point3d operator +(Point3d point, Vector3f vector) => new Point3d(point.m_x + vector.X, point.m_y + vector.Y, point.m_z + vector.Z);
    public static Point3d operator +(Vector3d vector, Point3d point) => point + vector;
    public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z);
    public static Point3d operator -(Point3d point, Vector3d vector) => new Point3d(point.m_x - vector.X, point.m_y - vector.Y, point.m_z - vector.Z);
    public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
    public static Point3d operator -(Point3d point) => new Point3d(-point.m_x, -point.m_y, -point.m_z);
    public static Point3d operator *(Point3d point, double t) => new Point3d(point.m_x * t, point.m_y * t, point.m_z * t);
    public static Point3d operator *(double t, Point3d point) => new Point3d(point.m_x * t, point.m_y * t, point.m_z * t);
    public static Point3d operator /(Point3d point, double t) => new Point3d(point.m_x / t, point.m_y / t, point.m_z / t);

    public static bool operator ==(Point3d a, Point3d b) => a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z;
    public static bool operator !=(Point3d a, Point3d b) => !(a == b);
    public static bool operator <(Point3d a, Point3d b) => a.CompareTo(b) < 0;
    public static bool operator <=(Point3d a, Point3d b) => a.CompareTo(b) <= 0;
    public static bool operator >(Point3d a, Point3d b) => a.CompareTo(b) > 0;
    public static bool operator >=(Point3d a, Point3d b) => a.CompareTo(b) >= 0;

    public static explicit operator Vector3d(Point3d point) => new Vector3d(point.m_x, point.m_y, point.m_z);
    public static explicit operator Point3d(Vector3d vector) => new Point3d(vector.X, vector.Y, vector.Z);
    public static explicit operator Point3f(Point3d point) => new Point3f((float)point.m_x, (float)point.m_y, (float)point.m_z);
    public static implicit operator Point3d(Point3f point) => new Point3d(point.X, point.Y, point.Z);
    public static implicit operator Point4d(Point3d point) => new Point4d(point.m_x, point.m_y, point.m_z, 1.0);

    public bool EpsilonEquals(Point3d other, double epsilon) =>
      RhinoMath.EpsilonEquals(m_x, other.m_x, epsilon) && RhinoMath.EpsilonEquals(m_y, other.m_y, epsilon) && RhinoMath.EpsilonEquals(m_z, other.m_z, epsilon);

    public int CompareTo(Point3d other)
    {
      if (m_x < other.m_x) return -1; if (m_x > other.m_x) return 1;
      if (m_y < other.m_y) return -1; if (m_y > other.m_y) return 1;
      if (m_z < other.m_z) return -1; if (m_z > other.m_z) return 1;
      return 0;
    }
    int IComparable.CompareTo(object obj) => obj is Point3d p ? CompareTo(p) : throw new ArgumentException("Input must be of type Point3d", nameof(obj));

    public bool Equals(Point3d other) => this == other;
    public override bool Equals(object obj) => obj is Point3d p && this == p;
    public override int GetHashCode() => m_x.GetHashCode() ^ m_y.GetHashCode() ^ m_z.GetHashCode();

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", m_x, m_y, m_z);
    public string ToString(string format, IFormatProvider formatProvider)
      => string.Format(formatProvider, "{0},{1},{2}", m_x.ToString(format, formatProvider), m_y.ToString(format, formatProvider), m_z.ToString(format, formatProvider));

    /// <summary>Blue-noise points in the rectangle [x0,x1]x[y0,y1] (z = 0). See CreateNoiseDistribution3D.</summary>
    public static Point3d[] CreateNoiseDistribution2D(int count, bool useOrderedThreshold, double x0, double y0, double x1, double y1)
      => NoiseDistribution(count, useOrderedThreshold, new[] { x0, y0, 0.0 }, new[] { x1, y1, 0.0 }, 2);

    /// <summary>
    /// Blue-noise points in the box [x0,x1]x[y0,y1]x[z0,z1]. With useOrderedThreshold the points come in
    /// best-candidate order (every prefix is evenly spread) and there are exactly count of them; otherwise
    /// they come from Poisson-disk dart throwing and there may be fewer than count.
    /// </summary>
    public static Point3d[] CreateNoiseDistribution3D(int count, bool useOrderedThreshold, double x0, double y0, double z0, double x1, double y1, double z1)
      => NoiseDistribution(count, useOrderedThreshold, new[] { x0, y0, z0 }, new[] { x1, y1, z1 }, 3);

    static Point3d[] NoiseDistribution(int count, bool ordered, double[] min, double[] max, int dim)
    {
      if (count <= 0) return new Point3d[0];
      var random = new Random(count);
      var size = new double[3];
      double measure = 1.0;
      for (int i = 0; i < dim; i++) { size[i] = Math.Abs(max[i] - min[i]); measure *= Math.Max(size[i], 1e-300); }
      double spacing = Math.Pow(measure / count, 1.0 / dim);
      var grid = new PointGrid(min, spacing, dim);
      var result = new System.Collections.Generic.List<Point3d>(count);

      Point3d Sample()
      {
        var c = new double[3];
        for (int i = 0; i < dim; i++) c[i] = min[i] + random.NextDouble() * (max[i] - min[i]);
        return new Point3d(c[0], c[1], dim == 3 ? c[2] : 0.0);
      }

      if (ordered)
      {
        const int candidates = 10;
        for (int n = 0; n < count; n++)
        {
          Point3d best = Sample();
          double bestDistance = -1.0;
          for (int k = 0; k < candidates && n > 0; k++)
          {
            var c = k == 0 ? best : Sample();
            double d = grid.NearestDistance(c);
            if (d > bestDistance) { bestDistance = d; best = c; }
          }
          grid.Add(best);
          result.Add(best);
        }
      }
      else
      {
        // Disc radius for which random sequential placement fills the region with about count points.
        double radius = spacing * (dim == 2 ? 0.82 : 0.76);
        int misses = 0, limit = 30 * count;
        while (result.Count < count && misses < limit)
        {
          var c = Sample();
          if (result.Count > 0 && grid.NearestDistance(c) < radius) { misses++; continue; }
          grid.Add(c);
          result.Add(c);
        }
      }
      return result.ToArray();
    }

    // Uniform grid of points for nearest-neighbour distances.
    sealed class PointGrid
    {
      readonly double[] m_min;
      readonly double m_cell;
      readonly int m_dim;
      readonly System.Collections.Generic.Dictionary<(int, int, int), System.Collections.Generic.List<Point3d>> m_cells = new System.Collections.Generic.Dictionary<(int, int, int), System.Collections.Generic.List<Point3d>>();
      int m_count;

      public PointGrid(double[] min, double cell, int dim) { m_min = min; m_cell = cell > 0 ? cell : 1.0; m_dim = dim; }

      (int, int, int) Key(Point3d p)
        => ((int)Math.Floor((p.X - m_min[0]) / m_cell), (int)Math.Floor((p.Y - m_min[1]) / m_cell), m_dim == 3 ? (int)Math.Floor((p.Z - m_min[2]) / m_cell) : 0);

      public void Add(Point3d p)
      {
        var key = Key(p);
        if (!m_cells.TryGetValue(key, out var list)) m_cells[key] = list = new System.Collections.Generic.List<Point3d>();
        list.Add(p);
        m_count++;
      }

      public double NearestDistance(Point3d p)
      {
        if (m_count == 0) return double.MaxValue;
        var (kx, ky, kz) = Key(p);
        double best = double.MaxValue;
        for (int ring = 0; ring < 1 << 20; ring++)
        {
          // Cells at Chebyshev distance 'ring' hold points no closer than (ring - 1) cells.
          if (best < double.MaxValue && (ring - 1) * m_cell > Math.Sqrt(best)) break;
          int zr = m_dim == 3 ? ring : 0;
          for (int dx = -ring; dx <= ring; dx++)
            for (int dy = -ring; dy <= ring; dy++)
              for (int dz = -zr; dz <= zr; dz++)
              {
                if (Math.Max(Math.Abs(dx), Math.Max(Math.Abs(dy), Math.Abs(dz))) != ring) continue;
                if (!m_cells.TryGetValue((kx + dx, ky + dy, kz + dz), out var list)) continue;
                foreach (var q in list) best = Math.Min(best, q.DistanceToSquared(p));
              }
        }
        return Math.Sqrt(best);
      }
    }

    public static bool TryParse(string input, out Point3d result)
    {
      result = Unset;
      if (string.IsNullOrWhiteSpace(input)) return false;
      var parts = input.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
      if (parts.Length != 3) return false;
      if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x)) return false;
      if (!double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y)) return false;
      if (!double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double z)) return false;
      result = new Point3d(x, y, z);
      return true;
    }
  }
}
