// Stand-in for the host SDK: Rhino.Geometry.ArcCurve, a curve holding an arc or circle, parameterised
// by arc length; evaluation is the arc's.
using System;

namespace Rhino.Geometry
{
  public class ArcCurve : Curve
  {
    Arc _arc;
    Interval _domain;

    public ArcCurve() : this(new Arc(Plane.WorldXY, 1.0, 2 * Math.PI)) { }
    public ArcCurve(Arc arc) : this(arc, 0.0, arc.Length) { }
    public ArcCurve(Arc arc, double t0, double t1)
    {
      _arc = arc;
      _domain = new Interval(t0, t1);
    }
    public ArcCurve(Circle circle) : this(new Arc(circle, 2 * Math.PI)) { }
    public ArcCurve(Circle circle, double t0, double t1) : this(new Arc(circle, 2 * Math.PI), t0, t1) { }
    public ArcCurve(ArcCurve other) : this(other._arc, other._domain.T0, other._domain.T1) { }

    public Arc Arc => _arc;
    public bool IsCompleteCircle => Math.Abs(_arc.Angle - 2 * Math.PI) <= 1e-12;
    public double Radius => _arc.Radius;
    public double AngleDegrees => _arc.Angle * 180.0 / Math.PI;

    public override Interval Domain
    {
      get => _domain;
      set => _domain = value;
    }

    public override int Degree => 2;
    public override bool IsClosed => IsCompleteCircle;
    public override bool IsValid => base.IsValid && _arc.IsValid;

    double AngleAt(double t) => _arc.AngleDomain.ParameterAt(_domain.NormalizedParameterAt(t));

    internal override void Evaluate(double t, out Point3d point, out Vector3d d1, out Vector3d d2)
    {
      var a = AngleAt(t);
      var pl = _arc.Plane;
      var r = _arc.Radius;
      double c = Math.Cos(a), s = Math.Sin(a);
      point = pl.Origin + r * c * pl.XAxis + r * s * pl.YAxis;
      var k = _arc.Angle / _domain.Length; // d(angle)/dt
      d1 = k * (-r * s * pl.XAxis + r * c * pl.YAxis);
      d2 = k * k * (-r * c * pl.XAxis - r * s * pl.YAxis);
    }

    internal override double[] SpanParameters() => new[] { _domain.T0, _domain.T1 };

    public override bool Reverse()
    {
      _arc.Reverse();
      _domain = new Interval(-_domain.T1, -_domain.T0);
      return true;
    }

    public override bool TryGetArc(out Arc arc, double tolerance)
    {
      arc = _arc;
      return true;
    }

    public override bool TryGetPlane(out Plane plane, double tolerance)
    {
      plane = _arc.Plane;
      return true;
    }

    public override bool IsLinear(double tolerance) => false;

    public override double GetLength(Interval subdomain) => _arc.Length * Math.Abs(subdomain.Length) / _domain.Length;

    internal override Curve TrimInternal(double t0, double t1)
    {
      var arc = _arc;
      arc.AngleDomain = new Interval(AngleAt(t0), AngleAt(t1));
      return new ArcCurve(arc, t0, t1);
    }

    public override bool Transform(Transform xform)
    {
      _arc.Transform(xform);
      return true;
    }

    public override GeometryBase Duplicate()
    {
      var dup = new ArcCurve(this);
      CopyUserStrings(dup);
      return dup;
    }

    public override NurbsCurve ToNurbsCurve()
    {
      var nc = NurbsCurve.FromArc(_arc);
      nc.Domain = _domain;
      return nc;
    }
  }
}
