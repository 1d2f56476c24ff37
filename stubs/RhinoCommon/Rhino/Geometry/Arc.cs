// Stand-in for the host SDK: Rhino.Geometry.Arc (a circle and an angle interval).
using System;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Arc : IEquatable<Arc>
  {
    Plane m_plane;
    double m_radius;
    Interval m_angle;

    public Arc(Circle circle, double angleRadians) : this(circle, new Interval(0.0, angleRadians)) { }

    public Arc(Circle circle, Interval angleIntervalRadians)
    {
      m_plane = circle.Plane;
      m_radius = circle.Radius;
      m_angle = angleIntervalRadians;
    }

    public Arc(Plane plane, double radius, double angleRadians)
    {
      m_plane = plane;
      m_radius = radius;
      m_angle = new Interval(0.0, angleRadians);
    }

    public Arc(Plane plane, Point3d center, double radius, double angleRadians) : this(plane, radius, angleRadians)
    {
      m_plane.Origin = center;
    }

    /// <summary>The arc from startPoint through pointOnInterior to endPoint.</summary>
    public Arc(Point3d startPoint, Point3d pointOnInterior, Point3d endPoint)
    {
      this = Unset;
      if (!Circle.TryCenter(startPoint, pointOnInterior, endPoint, out var center, out var normal)) return;
      var x = startPoint - center;
      m_plane = new Plane(center, x, Vector3d.CrossProduct(normal, x));
      m_radius = x.Length;
      m_angle = new Interval(0.0, SweepTo(endPoint));
    }

    /// <summary>The arc leaving startPoint along startTangent and ending at endPoint.</summary>
    public Arc(Point3d pointA, Vector3d tangentA, Point3d pointB)
    {
      this = Unset;
      var chord = pointB - pointA;
      var normal = Vector3d.CrossProduct(tangentA, chord);
      if (!normal.Unitize() || !tangentA.Unitize()) return;
      var towardCenter = Vector3d.CrossProduct(normal, tangentA);
      double d = chord * towardCenter;
      if (Math.Abs(d) <= RhinoMath.ZeroTolerance) return;
      double radius = chord.SquareLength / (2.0 * d);
      var center = pointA + radius * towardCenter;
      var x = pointA - center;
      m_plane = new Plane(center, x, Vector3d.CrossProduct(normal, x));
      m_radius = Math.Abs(radius);
      m_angle = new Interval(0.0, SweepTo(pointB));
    }

    double SweepTo(Point3d end)
    {
      m_plane.ClosestParameter(end, out double u, out double v);
      double a = Math.Atan2(v, u);
      if (a <= 0.0) a += 2.0 * Math.PI;
      return a;
    }

    public static Arc Unset => new Arc(Circle.Unset, Interval.Unset);

    public Plane Plane { get => m_plane; set => m_plane = value; }
    public double Radius { get => m_radius; set => m_radius = value; }
    public double Diameter { get => 2.0 * m_radius; set => m_radius = 0.5 * value; }
    public Point3d Center { get => m_plane.Origin; set => m_plane.Origin = value; }
    public Vector3d Normal => m_plane.ZAxis;
    public double Circumference => Math.Abs(2.0 * Math.PI * m_radius);
    public Interval AngleDomain { get => m_angle; set => m_angle = value; }
    public double StartAngle { get => m_angle.T0; set => m_angle.T0 = value; }
    public double EndAngle { get => m_angle.T1; set => m_angle.T1 = value; }
    public double Angle { get => m_angle.Length; set => m_angle.T1 = m_angle.T0 + value; }
    public double StartAngleDegrees { get => RhinoMath.ToDegrees(StartAngle); set => StartAngle = RhinoMath.ToRadians(value); }
    public double AngleDegrees { get => RhinoMath.ToDegrees(Angle); set => Angle = RhinoMath.ToRadians(value); }
    public double Length => Math.Abs(Angle * m_radius);
    public Point3d StartPoint => PointAt(m_angle.T0);
    public Point3d MidPoint => PointAt(m_angle.Mid);
    public Point3d EndPoint => PointAt(m_angle.T1);

    public bool IsValid
      => RhinoMath.IsValidDouble(m_radius) && m_radius > 0.0 && m_plane.IsValid && m_angle.IsValid
      && m_angle.IsIncreasing && m_angle.Length <= 2.0 * Math.PI + RhinoMath.ZeroTolerance;

    public bool IsCircle => Math.Abs(Math.Abs(Angle) - 2.0 * Math.PI) <= RhinoMath.ZeroTolerance;

    public Point3d PointAt(double t) => m_plane.PointAt(m_radius * Math.Cos(t), m_radius * Math.Sin(t));

    public Vector3d TangentAt(double t)
    {
      var v = -Math.Sin(t) * m_plane.XAxis + Math.Cos(t) * m_plane.YAxis;
      v.Unitize();
      return v;
    }

    /// <summary>Angle parameter in the domain of the point closest to testPoint.</summary>
    public double ClosestParameter(Point3d testPoint)
    {
      m_plane.ClosestParameter(testPoint, out double u, out double v);
      if (u == 0.0 && v == 0.0) return m_angle.T0;
      double a = Math.Atan2(v, u);
      double t0 = m_angle.Min, t1 = m_angle.Max;
      while (a < t0) a += 2.0 * Math.PI;
      while (a - 2.0 * Math.PI >= t0) a -= 2.0 * Math.PI;
      if (a <= t1) return a;
      // Outside the arc: take the nearer end.
      return PointAt(t0).DistanceTo(testPoint) <= PointAt(t1).DistanceTo(testPoint) ? t0 : t1;
    }

    public Point3d ClosestPoint(Point3d testPoint) => PointAt(ClosestParameter(testPoint));

    public BoundingBox BoundingBox()
    {
      if (!IsValid) return Geometry.BoundingBox.Empty;
      var box = new BoundingBox(new[] { StartPoint, EndPoint });
      var x = m_plane.XAxis;
      var y = m_plane.YAxis;
      for (int i = 0; i < 3; i++)
      {
        if (x[i] == 0.0 && y[i] == 0.0) continue;
        double extreme = Math.Atan2(y[i], x[i]);
        for (int k = 0; k < 2; k++)
        {
          double a = extreme + k * Math.PI;
          while (a < m_angle.Min) a += 2.0 * Math.PI;
          while (a - 2.0 * Math.PI >= m_angle.Min) a -= 2.0 * Math.PI;
          if (a <= m_angle.Max) box.Union(PointAt(a));
        }
      }
      return box;
    }

    public bool Transform(Transform xform)
    {
      var circle = new Circle(m_plane, m_radius);
      if (!circle.Transform(xform)) return false;
      m_plane = circle.Plane;
      m_radius = circle.Radius;
      return true;
    }

    /// <summary>Reverses the direction: the domain [a,b] becomes [-b,-a].</summary>
    public void Reverse()
    {
      m_angle = new Interval(-m_angle.T1, -m_angle.T0);
      m_plane.YAxis = -m_plane.YAxis;
      m_plane.ZAxis = -m_plane.ZAxis;
    }

    public NurbsCurve ToNurbsCurve() => IsValid ? NurbsCurve.CreateFromArc(this) : null;

    public bool EpsilonEquals(Arc other, double epsilon)
      => RhinoMath.EpsilonEquals(m_radius, other.m_radius, epsilon) && m_plane.EpsilonEquals(other.m_plane, epsilon) && m_angle.EpsilonEquals(other.m_angle, epsilon);

    public static bool operator ==(Arc a, Arc b) => a.Equals(b);
    public static bool operator !=(Arc a, Arc b) => !a.Equals(b);
    public bool Equals(Arc other) => m_radius == other.m_radius && m_plane == other.m_plane && m_angle == other.m_angle;
    public override bool Equals(object obj) => obj is Arc a && Equals(a);
    public override int GetHashCode() => m_plane.GetHashCode() ^ m_radius.GetHashCode() ^ m_angle.GetHashCode();
  }
}
