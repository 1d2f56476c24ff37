// Stand-in for the host SDK: Rhino.Geometry.PlaneSurface, a flat rectangle given by a plane and the
// extents along its axes; evaluation is plain math.
using System;

namespace Rhino.Geometry
{
  public class PlaneSurface : Surface
  {
    // point(u, v) = _origin + u * _x + v * _y, so that affine transforms keep the parameterisation
    Point3d _origin;
    Vector3d _x, _y;
    Interval _u, _v;

    public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents)
    {
      _origin = plane.Origin; _x = plane.XAxis; _y = plane.YAxis;
      _u = xExtents; _v = yExtents;
    }

    PlaneSurface(PlaneSurface other)
    {
      _origin = other._origin; _x = other._x; _y = other._y; _u = other._u; _v = other._v;
    }

    /// <summary>
    /// Changing the domain makes this stub's Plane differ from Rhino's. SetDomainInternal moves
    /// _origin to the point at parameter zero and rescales _x or _y, so Plane is then built from
    /// that moved origin and those rescaled axes. Rhino's PlaneSurface keeps its plane when only
    /// the domain changes.
    /// </summary>
    public Plane Plane => new Plane(_origin, _x, _y);

    public static PlaneSurface CreateThroughBox(Plane plane, BoundingBox box)
    {
      var corners = box.GetCorners();
      double u0 = double.MaxValue, u1 = double.MinValue, v0 = double.MaxValue, v1 = double.MinValue;
      foreach (var c in corners)
      {
        plane.ClosestParameter(c, out var u, out var v);
        u0 = Math.Min(u0, u); u1 = Math.Max(u1, u); v0 = Math.Min(v0, v); v1 = Math.Max(v1, v);
      }
      return new PlaneSurface(plane, new Interval(u0, u1), new Interval(v0, v1));
    }

    internal override void Evaluate(double u, double v, out Point3d point, out Vector3d du, out Vector3d dv)
    {
      point = _origin + u * _x + v * _y;
      du = _x; dv = _y;
    }

    internal override Interval GetDomain(int direction) => direction == 0 ? _u : _v;

    internal override void SetDomainInternal(int direction, Interval domain)
    {
      // keep the rectangle: the new parameter maps linearly onto the old extents
      var old = GetDomain(direction);
      var axis = direction == 0 ? _x : _y;
      var scale = old.Length / domain.Length;
      _origin += (old.T0 - domain.T0 * scale) * axis;
      if (direction == 0) { _x *= scale; _u = domain; } else { _y *= scale; _v = domain; }
    }

    internal override double[] SpanParameters(int direction) { var d = GetDomain(direction); return new[] { d.T0, d.T1 }; }
    public override int Degree(int direction) => 1;
    public override bool IsClosed(int direction) => false;

    public override bool TryGetPlane(out Plane plane, double tolerance)
    {
      plane = Plane;
      return true;
    }

    public override Curve IsoCurve(int direction, double constantParameter)
    {
      return direction == 0
        ? new LineCurve(new Line(PointAt(_u.T0, constantParameter), PointAt(_u.T1, constantParameter)), _u.T0, _u.T1)
        : new LineCurve(new Line(PointAt(constantParameter, _v.T0), PointAt(constantParameter, _v.T1)), _v.T0, _v.T1);
    }

    public override Surface Trim(Interval u, Interval v)
    {
      var s = new PlaneSurface(this);
      s._u = new Interval(Math.Max(u.Min, _u.Min), Math.Min(u.Max, _u.Max));
      s._v = new Interval(Math.Max(v.Min, _v.Min), Math.Min(v.Max, _v.Max));
      return s;
    }

    public override bool Transform(Transform xform)
    {
      var o = _origin; var px = _origin + _x; var py = _origin + _y;
      o.Transform(xform); px.Transform(xform); py.Transform(xform);
      _origin = o; _x = px - o; _y = py - o;
      return true;
    }

    public override GeometryBase Duplicate()
    {
      var dup = new PlaneSurface(this);
      CopyUserStrings(dup);
      return dup;
    }

    public override BoundingBox GetBoundingBox(bool accurate)
      => new BoundingBox(new[] { PointAt(_u.T0, _v.T0), PointAt(_u.T1, _v.T0), PointAt(_u.T1, _v.T1), PointAt(_u.T0, _v.T1) });

    public override NurbsSurface ToNurbsSurface()
    {
      var ns = NurbsSurface.CreateFromCorners(PointAt(_u.T0, _v.T0), PointAt(_u.T1, _v.T0), PointAt(_u.T1, _v.T1), PointAt(_u.T0, _v.T1));
      ns.SetDomain(0, _u);
      ns.SetDomain(1, _v);
      return ns;
    }
  }
}
