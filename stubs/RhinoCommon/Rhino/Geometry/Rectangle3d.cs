// Stand-in for the host SDK: Rhino.Geometry.Rectangle3d (a plane and two intervals; the perimeter runs
// through corners 0..3, parameter t in [0,4]).
using System;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Rectangle3d : IEquatable<Rectangle3d>
  {
    Plane m_plane;
    Interval m_x, m_y;

    public Rectangle3d(Plane plane, double width, double height) : this(plane, new Interval(0, width), new Interval(0, height)) { }

    public Rectangle3d(Plane plane, Interval width, Interval height)
    {
      m_plane = plane;
      m_x = width;
      m_y = height;
    }

    /// <summary>From two corners, measured in the plane.</summary>
    public Rectangle3d(Plane plane, Point3d cornerA, Point3d cornerB)
    {
      m_plane = plane;
      plane.ClosestParameter(cornerA, out double ax, out double ay);
      plane.ClosestParameter(cornerB, out double bx, out double by);
      m_x = new Interval(ax, bx);
      m_y = new Interval(ay, by);
    }

    public static Rectangle3d Unset => new Rectangle3d(Plane.Unset, Interval.Unset, Interval.Unset);

    public Plane Plane { get => m_plane; set => m_plane = value; }
    public Interval X { get => m_x; set => m_x = value; }
    public Interval Y { get => m_y; set => m_y = value; }
    public double Width => Math.Abs(m_x.Length);
    public double Height => Math.Abs(m_y.Length);
    public double Area => Width * Height;
    public double Circumference => 2.0 * (Width + Height);
    public Point3d Center => PointAt(0.5, 0.5);
    public bool IsValid => m_plane.IsValid && m_x.IsValid && m_y.IsValid;

    public BoundingBox BoundingBox => new BoundingBox(new[] { Corner(0), Corner(1), Corner(2), Corner(3) });

    /// <summary>Corner 0 at (X.T0, Y.T0), then counter-clockwise in the plane's X/Y order.</summary>
    public Point3d Corner(int index)
    {
      switch (index)
      {
        case 0: return m_plane.PointAt(m_x.T0, m_y.T0);
        case 1: return m_plane.PointAt(m_x.T1, m_y.T0);
        case 2: return m_plane.PointAt(m_x.T1, m_y.T1);
        case 3: return m_plane.PointAt(m_x.T0, m_y.T1);
      }
      return Point3d.Unset;
    }

    /// <summary>Point at normalized parameters along X and Y.</summary>
    public Point3d PointAt(double x, double y) => m_plane.PointAt(m_x.ParameterAt(x), m_y.ParameterAt(y));

    /// <summary>Point on the perimeter; t in [0,4], edge i running from corner i to corner i+1.</summary>
    public Point3d PointAt(double t)
    {
      double s = t % 4.0;
      if (s < 0) s += 4.0;
      int edge = Math.Min(3, (int)Math.Floor(s));
      return new Line(Corner(edge), Corner((edge + 1) % 4)).PointAt(s - edge);
    }

    public void MakeIncreasing()
    {
      m_x.MakeIncreasing();
      m_y.MakeIncreasing();
    }

    /// <summary>Moves the plane origin to a corner, keeping the rectangle where it is.</summary>
    public void RecenterPlane(int index) => RecenterPlane(Corner(index));

    public void RecenterPlane(Point3d origin)
    {
      m_plane.ClosestParameter(origin, out double u, out double v);
      m_plane.Origin = m_plane.PointAt(u, v);
      m_x -= u;
      m_y -= v;
    }

    public Polyline ToPolyline() => new Polyline(new[] { Corner(0), Corner(1), Corner(2), Corner(3), Corner(0) });
    public NurbsCurve ToNurbsCurve() => ToPolyline().ToNurbsCurve();

    public Point3d ClosestPoint(Point3d point) => ClosestPoint(point, true);

    public Point3d ClosestPoint(Point3d point, bool includeInterior)
    {
      m_plane.ClosestParameter(point, out double u, out double v);
      double cu = Math.Max(m_x.Min, Math.Min(m_x.Max, u)), cv = Math.Max(m_y.Min, Math.Min(m_y.Max, v));
      bool inside = u > m_x.Min && u < m_x.Max && v > m_y.Min && v < m_y.Max;
      if (includeInterior || !inside) return m_plane.PointAt(cu, cv);
      return ToPolyline().ClosestPoint(point);
    }

    /// <summary>Containment of the point projected to the plane.</summary>
    public PointContainment Contains(Point3d pt)
    {
      m_plane.ClosestParameter(pt, out double u, out double v);
      double tol = RhinoMath.SqrtEpsilon * Math.Max(1.0, Math.Max(Width, Height));
      if (u < m_x.Min - tol || u > m_x.Max + tol || v < m_y.Min - tol || v > m_y.Max + tol) return PointContainment.Outside;
      if (u > m_x.Min + tol && u < m_x.Max - tol && v > m_y.Min + tol && v < m_y.Max - tol) return PointContainment.Inside;
      return PointContainment.Coincident;
    }

    /// <summary>Applies a transformation that keeps the rectangle's sides perpendicular.</summary>
    public bool Transform(Transform xform)
    {
      var o = xform * m_plane.Origin;
      var x = xform * (m_plane.Origin + m_plane.XAxis) - o;
      var y = xform * (m_plane.Origin + m_plane.YAxis) - o;
      double sx = x.Length, sy = y.Length;
      if (!(sx > 0) || !(sy > 0)) return false;
      if (Math.Abs(x * y) > RhinoMath.SqrtEpsilon * sx * sy) return false;
      m_plane = new Plane(o, x, y);
      m_x *= sx;
      m_y *= sy;
      return true;
    }

    public static bool operator ==(Rectangle3d a, Rectangle3d b) => a.Equals(b);
    public static bool operator !=(Rectangle3d a, Rectangle3d b) => !a.Equals(b);
    public bool Equals(Rectangle3d other) => m_plane == other.m_plane && m_x == other.m_x && m_y == other.m_y;
    public override bool Equals(object obj) => obj is Rectangle3d r && Equals(r);
    public override int GetHashCode() => m_plane.GetHashCode() ^ m_x.GetHashCode() ^ m_y.GetHashCode();
  }
}
