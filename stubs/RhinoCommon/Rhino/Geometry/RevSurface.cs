// Stand-in for the host SDK: Rhino.Geometry.RevSurface, a profile curve turned about an axis. Parameter
// u is the angle, v the profile's parameter; evaluation and the NURBS form are plain math.
using System;

namespace Rhino.Geometry
{
  public class RevSurface : Surface
  {
    Curve _curve;
    Line _axis;
    Interval _angle;
    Interval _u;

    RevSurface(Curve curve, Line axis, Interval angle)
    {
      _curve = curve; _axis = axis; _angle = angle; _u = angle;
    }

    public static RevSurface Create(Curve revoluteCurve, Line axisOfRevolution)
      => Create(revoluteCurve, axisOfRevolution, 0.0, 2 * Math.PI);

    public static RevSurface Create(Curve revoluteCurve, Line axisOfRevolution, double startAngleRadians, double endAngleRadians)
    {
      if (revoluteCurve == null || !axisOfRevolution.IsValid || axisOfRevolution.Length <= 0 || endAngleRadians <= startAngleRadians) return null;
      return new RevSurface(revoluteCurve.DuplicateCurve(), axisOfRevolution, new Interval(startAngleRadians, endAngleRadians));
    }

    public static RevSurface Create(Polyline revolutePolyline, Line axisOfRevolution)
      => revolutePolyline == null ? null : Create(new PolylineCurve(revolutePolyline), axisOfRevolution);
    public static RevSurface Create(Line revoluteLine, Line axisOfRevolution) => Create(new LineCurve(revoluteLine), axisOfRevolution);

    public static RevSurface Create(Line revoluteLine, Line axisOfRevolution, double startAngleRadians, double endAngleRadians)
      => Create(new LineCurve(revoluteLine), axisOfRevolution, startAngleRadians, endAngleRadians);

    public Curve Curve => _curve;
    public Line Axis => _axis;
    public Interval Angle => _angle;

    double AngleAt(double u) => _angle.ParameterAt(_u.NormalizedParameterAt(u));

    internal override void Evaluate(double u, double v, out Point3d point, out Vector3d du, out Vector3d dv)
    {
      _curve.Evaluate(v, out var p, out var d1, out _);
      var a = AngleAt(u);
      var axis = _axis.Direction;
      axis.Unitize();
      var rot = Geometry.Transform.Rotation(a, axis, _axis.From);
      point = p; point.Transform(rot);
      dv = d1; dv.Transform(rot);
      // d/du of a rotation about the axis: axis x (point - axis point), scaled by d(angle)/du
      var foot = _axis.ClosestPoint(point, false);
      du = Vector3d.CrossProduct(axis, point - foot) * (_angle.Length / _u.Length);
    }

    internal override Interval GetDomain(int direction) => direction == 0 ? _u : _curve.Domain;
    internal override void SetDomainInternal(int direction, Interval domain)
    {
      if (direction == 0) _u = domain; else _curve.Domain = domain;
    }
    internal override double[] SpanParameters(int direction)
      => direction == 0 ? new[] { _u.T0, _u.T1 } : _curve.SpanParameters();
    public override int Degree(int direction) => direction == 0 ? 2 : _curve.Degree;

    public override bool IsClosed(int direction)
      => direction == 0 ? Math.Abs(_angle.Length - 2 * Math.PI) <= 1e-12 : _curve.IsClosed;

    public override bool Transform(Transform xform)
    {
      _curve.Transform(xform);
      _axis.Transform(xform);
      return true;
    }

    public override GeometryBase Duplicate()
    {
      var dup = new RevSurface(_curve.DuplicateCurve(), _axis, _angle) { _u = _u };
      CopyUserStrings(dup);
      return dup;
    }

    /// <summary>Profile control points swept by rational quadratic arcs.</summary>
    public override NurbsSurface ToNurbsSurface()
    {
      var profile = _curve.ToNurbsCurve();
      if (profile == null) return null;
      var arc = NurbsCurve.FromArc(new Arc(Plane.WorldXY, 1.0, _angle.Length));
      var axis = _axis.Direction; axis.Unitize();
      var start = Geometry.Transform.Rotation(_angle.T0, axis, _axis.From);
      var ns = NurbsSurface.FromCurves(arc, profile, (a, p) =>
      {
        var foot = _axis.ClosestPoint(p, false);
        var x = p - foot;
        var y = Vector3d.CrossProduct(axis, x);
        var q = foot + a.X * x + a.Y * y;
        q.Transform(start);
        return q;
      });
      ns.SetDomain(0, _u);
      return ns;
    }
  }
}
