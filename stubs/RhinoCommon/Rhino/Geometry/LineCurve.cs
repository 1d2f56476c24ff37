// Stand-in for the host SDK: Rhino.Geometry.LineCurve, a curve holding a line; evaluation is the line's.
using System;

namespace Rhino.Geometry
{
  public class LineCurve : Curve
  {
    Line _line;
    Interval _domain;

    public LineCurve() : this(new Line(Point3d.Origin, new Point3d(1, 0, 0))) { }
    public LineCurve(Line line) : this(line, 0.0, line.Length) { }
    public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }
    public LineCurve(Point2d from, Point2d to) : this(new Line(new Point3d(from.X, from.Y, 0), new Point3d(to.X, to.Y, 0))) { }
    public LineCurve(Line line, double t0, double t1)
    {
      _line = line;
      _domain = new Interval(t0, t1);
    }
    public LineCurve(LineCurve other) : this(other._line, other._domain.T0, other._domain.T1) { }

    public Line Line
    {
      get => _line;
      set => _line = value;
    }

    public override Interval Domain
    {
      get => _domain;
      // Any interval is stored here, even a decreasing or zero-length one. The host only accepts a
      // domain with T0 below T1 and otherwise leaves the old domain in place.
      set => _domain = value;
    }

    public override int Degree => 1;
    public override bool IsClosed => false;
    public override bool IsValid => base.IsValid && _line.IsValid && _line.Length > 0;

    internal override void Evaluate(double t, out Point3d point, out Vector3d d1, out Vector3d d2)
    {
      var s = _domain.NormalizedParameterAt(t);
      point = _line.PointAt(s);
      d1 = _line.Direction / _domain.Length;
      d2 = Vector3d.Zero;
    }

    internal override double[] SpanParameters() => new[] { _domain.T0, _domain.T1 };

    internal override bool SetEndPoints(Point3d start, Point3d end)
    {
      _line = new Line(start, end);
      return true;
    }

    public override bool Reverse()
    {
      _line.Flip();
      _domain = new Interval(-_domain.T1, -_domain.T0);
      return true;
    }

    public override bool TryGetPolyline(out Polyline polyline)
    {
      polyline = new Polyline(new[] { _line.From, _line.To });
      return true;
    }

    public override bool TryGetPlane(out Plane plane, double tolerance) => FitPlane(new[] { _line.From, _line.To }, tolerance, out plane);
    public override bool IsLinear(double tolerance) => _line.Length > tolerance;

    public override bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
    {
      var s = Math.Max(0, Math.Min(1, _line.ClosestParameter(testPoint)));
      t = _domain.ParameterAt(s);
      return maximumDistance <= 0 || _line.PointAt(s).DistanceTo(testPoint) <= maximumDistance;
    }

    public override double GetLength(Interval subdomain) => _line.Length * Math.Abs(subdomain.Length) / _domain.Length;

    internal override Curve TrimInternal(double t0, double t1)
      => new LineCurve(new Line(PointAt(t0), PointAt(t1)), t0, t1);

    public override bool Transform(Transform xform)
    {
      _line.Transform(xform);
      return true;
    }

    public override GeometryBase Duplicate()
    {
      var dup = new LineCurve(this);
      CopyUserStrings(dup);
      return dup;
    }

    public override BoundingBox GetBoundingBox(bool accurate) => _line.BoundingBox;

    public override NurbsCurve ToNurbsCurve()
    {
      var nc = NurbsCurve.Create(false, 1, new[] { _line.From, _line.To });
      nc.Domain = _domain;
      return nc;
    }
  }
}
