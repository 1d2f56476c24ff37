// Stand-in for the host SDK: Rhino.Geometry.Sphere (an equatorial plane and a radius).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Sphere : IEquatable<Sphere>
  {
    Plane m_plane;
    double m_radius;

    public Sphere(Point3d center, double radius)
    {
      m_plane = Plane.WorldXY;
      m_plane.Origin = center;
      m_radius = radius;
    }

    public Sphere(Plane equatorialPlane, double radius)
    {
      m_plane = equatorialPlane;
      m_radius = radius;
    }

    public static Sphere Unset => new Sphere(Plane.Unset, RhinoMath.UnsetValue);

    public Plane EquatorialPlane { get => m_plane; set => m_plane = value; }
    public double Radius { get => m_radius; set => m_radius = value; }
    public double Diameter { get => 2.0 * m_radius; set => m_radius = 0.5 * value; }
    public Point3d Center { get => m_plane.Origin; set => m_plane.Origin = value; }
    public Point3d NorthPole => m_plane.PointAt(0.0, 0.0, m_radius);
    public Point3d SouthPole => m_plane.PointAt(0.0, 0.0, -m_radius);
    public bool IsValid => m_plane.IsValid && RhinoMath.IsValidDouble(m_radius) && m_radius > 0.0;

    public BoundingBox BoundingBox
    {
      get
      {
        var r = new Vector3d(m_radius, m_radius, m_radius);
        return new BoundingBox(Center - r, Center + r);
      }
    }

    /// <summary>Point at longitude and latitude (radians).</summary>
    public Point3d PointAt(double longitudeRadians, double latitudeRadians)
      => Center + m_radius * NormalAt(longitudeRadians, latitudeRadians);

    public Vector3d NormalAt(double longitudeRadians, double latitudeRadians)
    {
      double c = Math.Cos(latitudeRadians);
      return c * Math.Cos(longitudeRadians) * m_plane.XAxis + c * Math.Sin(longitudeRadians) * m_plane.YAxis + Math.Sin(latitudeRadians) * m_plane.ZAxis;
    }

    /// <summary>The parallel circle at a latitude (radians).</summary>
    public Circle LatitudeRadians(double radians)
    {
      var plane = m_plane;
      plane.Origin = m_plane.PointAt(0.0, 0.0, m_radius * Math.Sin(radians));
      return new Circle(plane, m_radius * Math.Cos(radians));
    }

    public bool ClosestParameter(Point3d testPoint, out double longitudeRadians, out double latitudeRadians)
    {
      m_plane.RemapToPlaneSpace(testPoint, out var p);
      longitudeRadians = Math.Atan2(p.Y, p.X);
      if (longitudeRadians < 0.0) longitudeRadians += 2.0 * Math.PI;
      double rho = Math.Sqrt(p.X * p.X + p.Y * p.Y);
      latitudeRadians = Math.Atan2(p.Z, rho);
      return true;
    }

    public Point3d ClosestPoint(Point3d testPoint)
    {
      var v = testPoint - Center;
      if (!v.Unitize()) return NorthPole;
      return Center + m_radius * v;
    }

    public bool Transform(Transform xform)
    {
      var center = xform * Center;
      var onSphere = xform * m_plane.PointAt(m_radius, 0.0, 0.0);
      if (!m_plane.Transform(xform)) return false;
      m_plane.Origin = center;
      m_radius = center.DistanceTo(onSphere);
      return true;
    }

    /// <summary>Surface of revolution: the meridian from the south to the north pole turned about the polar axis.</summary>
    public RevSurface ToRevSurface()
    {
      if (!IsValid) return null;
      var meridianPlane = new Plane(Center, m_plane.XAxis, m_plane.ZAxis);
      var meridian = new ArcCurve(new Arc(new Circle(meridianPlane, m_radius), new Interval(-0.5 * Math.PI, 0.5 * Math.PI)));
      return RevSurface.Create(meridian, new Line(SouthPole, NorthPole));
    }

    public NurbsSurface ToNurbsSurface() => ToRevSurface()?.ToNurbsSurface();

    public Brep ToBrep()
    {
      var rev = ToRevSurface();
      return rev == null ? null : Brep.CreateFromRevSurface(rev, false, false);
    }

    /// <summary>Least-squares sphere through the points.</summary>
    public static Sphere FitSphereToPoints(IEnumerable<Point3d> points)
    {
      if (points == null) return Unset;
      var list = points.ToList();
      if (list.Count < 4) return Unset;
      // Solve x^2+y^2+z^2 + D x + E y + F z + G = 0 in the least-squares sense.
      var m = new double[4, 5];
      foreach (var p in list)
      {
        double[] row = { p.X, p.Y, p.Z, 1.0 };
        double rhs = -(p.X * p.X + p.Y * p.Y + p.Z * p.Z);
        for (int i = 0; i < 4; i++)
        {
          for (int j = 0; j < 4; j++) m[i, j] += row[i] * row[j];
          m[i, 4] += row[i] * rhs;
        }
      }
      for (int col = 0; col < 4; col++)
      {
        int pivot = col;
        for (int r = col + 1; r < 4; r++) if (Math.Abs(m[r, col]) > Math.Abs(m[pivot, col])) pivot = r;
        if (Math.Abs(m[pivot, col]) < 1e-300) return Unset;
        for (int k = 0; k < 5; k++) { double t = m[col, k]; m[col, k] = m[pivot, k]; m[pivot, k] = t; }
        for (int r = 0; r < 4; r++)
        {
          if (r == col) continue;
          double f = m[r, col] / m[col, col];
          for (int k = col; k < 5; k++) m[r, k] -= f * m[col, k];
        }
      }
      double d = m[0, 4] / m[0, 0], e = m[1, 4] / m[1, 1], f2 = m[2, 4] / m[2, 2], g = m[3, 4] / m[3, 3];
      var center = new Point3d(-0.5 * d, -0.5 * e, -0.5 * f2);
      double r2 = center.X * center.X + center.Y * center.Y + center.Z * center.Z - g;
      if (!(r2 > 0.0)) return Unset;
      return new Sphere(center, Math.Sqrt(r2));
    }

    public static bool operator ==(Sphere a, Sphere b) => a.Equals(b);
    public static bool operator !=(Sphere a, Sphere b) => !a.Equals(b);
    public bool Equals(Sphere other) => m_plane == other.m_plane && m_radius == other.m_radius;
    public override bool Equals(object obj) => obj is Sphere s && Equals(s);
    public override int GetHashCode() => m_plane.GetHashCode() ^ m_radius.GetHashCode();
  }
}
