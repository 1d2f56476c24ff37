// Stand-in for the host SDK: Rhino.Geometry.Box (a plane-oriented box: a plane and three intervals).
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Box : IEquatable<Box>
  {
    Plane m_plane;
    Interval m_dx, m_dy, m_dz;

    public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
    {
      m_plane = basePlane;
      m_dx = xSize;
      m_dy = ySize;
      m_dz = zSize;
    }

    public Box(BoundingBox bbox) : this(Plane.WorldXY, bbox) { }

    /// <summary>A box in the plane from a box measured in the plane's coordinates.</summary>
    public Box(Plane basePlane, BoundingBox boundingbox)
    {
      m_plane = basePlane;
      m_dx = new Interval(boundingbox.Min.X, boundingbox.Max.X);
      m_dy = new Interval(boundingbox.Min.Y, boundingbox.Max.Y);
      m_dz = new Interval(boundingbox.Min.Z, boundingbox.Max.Z);
    }

    public Box(Plane basePlane, IEnumerable<Point3d> points)
    {
      var bbox = BoundingBox.Empty;
      foreach (var p in points)
      {
        basePlane.RemapToPlaneSpace(p, out var local);
        bbox.Union(local);
      }
      this = bbox.IsValid ? new Box(basePlane, bbox) : Unset;
    }

    public Box(Plane basePlane, GeometryBase geometry) : this(basePlane, geometry.GetBoundingBox(basePlane)) { }

    public static Box Unset => new Box(Plane.Unset, Interval.Unset, Interval.Unset, Interval.Unset);

    public Plane Plane { get => m_plane; set => m_plane = value; }
    public Interval X { get => m_dx; set => m_dx = value; }
    public Interval Y { get => m_dy; set => m_dy = value; }
    public Interval Z { get => m_dz; set => m_dz = value; }

    public bool IsValid => m_plane.IsValid && m_dx.IsIncreasing && m_dy.IsIncreasing && m_dz.IsIncreasing;
    public Point3d Center => PointAt(0.5, 0.5, 0.5);
    public double Area
    {
      get
      {
        double a = Math.Abs(m_dx.Length), b = Math.Abs(m_dy.Length), c = Math.Abs(m_dz.Length);
        return 2.0 * (a * b + b * c + c * a);
      }
    }
    public double Volume => Math.Abs(m_dx.Length * m_dy.Length * m_dz.Length);

    public BoundingBox BoundingBox => new BoundingBox(GetCorners());

    /// <summary>Point at unitized parameters along the three intervals.</summary>
    public Point3d PointAt(double x, double y, double z)
      => m_plane.PointAt(m_dx.ParameterAt(x), m_dy.ParameterAt(y), m_dz.ParameterAt(z));

    /// <summary>Eight corners: the bottom four counter-clockwise, then the top four.</summary>
    public Point3d[] GetCorners()
    {
      return new[]
      {
        m_plane.PointAt(m_dx.T0, m_dy.T0, m_dz.T0), m_plane.PointAt(m_dx.T1, m_dy.T0, m_dz.T0),
        m_plane.PointAt(m_dx.T1, m_dy.T1, m_dz.T0), m_plane.PointAt(m_dx.T0, m_dy.T1, m_dz.T0),
        m_plane.PointAt(m_dx.T0, m_dy.T0, m_dz.T1), m_plane.PointAt(m_dx.T1, m_dy.T0, m_dz.T1),
        m_plane.PointAt(m_dx.T1, m_dy.T1, m_dz.T1), m_plane.PointAt(m_dx.T0, m_dy.T1, m_dz.T1),
      };
    }

    Point3d Local(Point3d point)
    {
      m_plane.RemapToPlaneSpace(point, out var local);
      return local;
    }

    public bool Contains(Point3d point) => Contains(point, false);
    public bool Contains(Point3d point, bool strict)
    {
      if (!IsValid) return false;
      var p = Local(point);
      return m_dx.IncludesParameter(p.X, strict) && m_dy.IncludesParameter(p.Y, strict) && m_dz.IncludesParameter(p.Z, strict);
    }
    public bool Contains(BoundingBox box) => Contains(box, false);
    public bool Contains(BoundingBox box, bool strict)
    {
      if (!box.IsValid) return false;
      foreach (var c in box.GetCorners()) if (!Contains(c, strict)) return false;
      return true;
    }
    public bool Contains(Box box) => Contains(box, false);
    public bool Contains(Box box, bool strict)
    {
      if (!box.IsValid) return false;
      foreach (var c in box.GetCorners()) if (!Contains(c, strict)) return false;
      return true;
    }

    public Point3d ClosestPoint(Point3d point)
    {
      var p = Local(point);
      return m_plane.PointAt(Clamp(p.X, m_dx), Clamp(p.Y, m_dy), Clamp(p.Z, m_dz));
    }

    /// <summary>Without the interior, a point inside goes to the nearest face.</summary>
    public Point3d ClosestPoint(Point3d point, bool includeInterior)
    {
      var p = Local(point);
      double x = Clamp(p.X, m_dx), y = Clamp(p.Y, m_dy), z = Clamp(p.Z, m_dz);
      if (!includeInterior && x == p.X && y == p.Y && z == p.Z)
      {
        double dx = Math.Min(x - m_dx.Min, m_dx.Max - x), dy = Math.Min(y - m_dy.Min, m_dy.Max - y), dz = Math.Min(z - m_dz.Min, m_dz.Max - z);
        if (dx <= dy && dx <= dz) x = x - m_dx.Min < m_dx.Max - x ? m_dx.Min : m_dx.Max;
        else if (dy <= dz) y = y - m_dy.Min < m_dy.Max - y ? m_dy.Min : m_dy.Max;
        else z = z - m_dz.Min < m_dz.Max - z ? m_dz.Min : m_dz.Max;
      }
      return m_plane.PointAt(x, y, z);
    }

    public Point3d FurthestPoint(Point3d point)
    {
      var p = Local(point);
      return m_plane.PointAt(Far(p.X, m_dx), Far(p.Y, m_dy), Far(p.Z, m_dz));
    }

    static double Clamp(double t, Interval i) => t < i.Min ? i.Min : t > i.Max ? i.Max : t;
    static double Far(double t, Interval i) => Math.Abs(t - i.Min) > Math.Abs(t - i.Max) ? i.Min : i.Max;

    public void Inflate(double amount) => Inflate(amount, amount, amount);
    public void Inflate(double xAmount, double yAmount, double zAmount)
    {
      m_dx = Grow(m_dx, xAmount);
      m_dy = Grow(m_dy, yAmount);
      m_dz = Grow(m_dz, zAmount);
    }

    static Interval Grow(Interval i, double amount)
      => i.IsDecreasing ? new Interval(i.T0 + amount, i.T1 - amount) : new Interval(i.T0 - amount, i.T1 + amount);

    public bool MakeValid()
    {
      m_dx.MakeIncreasing();
      m_dy.MakeIncreasing();
      m_dz.MakeIncreasing();
      return IsValid;
    }

    /// <summary>Moves the base plane origin to the point, keeping the box where it is.</summary>
    public void RepositionBasePlane(Point3d origin)
    {
      var p = Local(origin);
      m_plane.Origin = origin;
      m_dx -= p.X;
      m_dy -= p.Y;
      m_dz -= p.Z;
    }

    /// <summary>Applies a transformation that keeps the box axes perpendicular (a similarity or an axis scale).</summary>
    public bool Transform(Transform xform)
    {
      var o = xform * m_plane.Origin;
      var x = xform * (m_plane.Origin + m_plane.XAxis) - o;
      var y = xform * (m_plane.Origin + m_plane.YAxis) - o;
      var z = xform * (m_plane.Origin + m_plane.ZAxis) - o;
      double sx = x.Length, sy = y.Length, sz = z.Length;
      if (!(sx > 0) || !(sy > 0) || !(sz > 0)) return false;
      const double tol = RhinoMath.SqrtEpsilon;
      if (Math.Abs(x * y) > tol * sx * sy || Math.Abs(y * z) > tol * sy * sz || Math.Abs(z * x) > tol * sz * sx) return false;
      var plane = new Plane(o, x, y);
      m_dx *= sx;
      m_dy *= sy;
      m_dz = plane.ZAxis * z > 0 ? m_dz * sz : new Interval(-m_dz.T1 * sz, -m_dz.T0 * sz);
      m_plane = plane;
      return true;
    }

    public Brep ToBrep() => Brep.CreateFromBox(this);

    /// <summary>The bottom rectangle extruded along the box Z axis, capped.</summary>
    public Extrusion ToExtrusion()
    {
      if (!IsValid) return null;
      var bottom = m_plane;
      bottom.Origin = m_plane.PointAt(0, 0, m_dz.T0);
      var profile = new Rectangle3d(bottom, m_dx, m_dy).ToNurbsCurve();
      var extrusion = Extrusion.Create(profile, m_dz.Length, true);
      if (extrusion != null && (extrusion.PathEnd - extrusion.PathStart) * m_plane.ZAxis < 0)
        extrusion = Extrusion.Create(profile, -m_dz.Length, true);
      return extrusion;
    }

    public bool EpsilonEquals(Box other, double epsilon)
      => m_plane.EpsilonEquals(other.m_plane, epsilon) && m_dx.EpsilonEquals(other.m_dx, epsilon)
      && m_dy.EpsilonEquals(other.m_dy, epsilon) && m_dz.EpsilonEquals(other.m_dz, epsilon);

    public static bool operator ==(Box a, Box b) => a.Equals(b);
    public static bool operator !=(Box a, Box b) => !a.Equals(b);
    public bool Equals(Box other) => m_plane == other.m_plane && m_dx == other.m_dx && m_dy == other.m_dy && m_dz == other.m_dz;
    public override bool Equals(object obj) => obj is Box b && Equals(b);
    public override int GetHashCode() => m_plane.GetHashCode() ^ m_dx.GetHashCode() ^ m_dy.GetHashCode() ^ m_dz.GetHashCode();
  }
}
