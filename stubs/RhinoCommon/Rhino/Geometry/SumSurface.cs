// Stand-in for the host SDK: Rhino.Geometry.SumSurface, the sum of two curves: S(u, v) = A(u) + B(v) - B(v0),
// so that the v0 edge is curve A. Evaluation and the NURBS form (exact for non-rational curves) are plain math.
namespace Rhino.Geometry
{
  public class SumSurface : Surface
  {
    readonly Curve _a, _b;
    Point3d _basePoint;

    SumSurface(Curve a, Curve b, Point3d basePoint) { _a = a; _b = b; _basePoint = basePoint; }

    public static SumSurface Create(Curve curveA, Curve curveB)
    {
      if (curveA == null || curveB == null || !curveA.IsValid || !curveB.IsValid) return null;
      return new SumSurface(curveA.DuplicateCurve(), curveB.DuplicateCurve(), curveB.PointAtStart);
    }

    internal override void Evaluate(double u, double v, out Point3d point, out Vector3d du, out Vector3d dv)
    {
      _a.Evaluate(u, out var pa, out du, out _);
      _b.Evaluate(v, out var pb, out dv, out _);
      point = pa + (pb - _basePoint);
    }

    internal override Interval GetDomain(int direction) => direction == 0 ? _a.Domain : _b.Domain;
    internal override void SetDomainInternal(int direction, Interval domain)
    {
      if (direction == 0) _a.Domain = domain; else _b.Domain = domain;
    }
    internal override double[] SpanParameters(int direction) => direction == 0 ? _a.SpanParameters() : _b.SpanParameters();
    public override int Degree(int direction) => direction == 0 ? _a.Degree : _b.Degree;

    public override bool Transform(Transform xform)
    {
      _a.Transform(xform);
      _b.Transform(xform);
      _basePoint.Transform(xform);
      return true;
    }

    public override GeometryBase Duplicate()
    {
      var dup = new SumSurface(_a.DuplicateCurve(), _b.DuplicateCurve(), _basePoint);
      CopyUserStrings(dup);
      return dup;
    }

    public override NurbsSurface ToNurbsSurface()
    {
      var a = _a.ToNurbsCurve(); var b = _b.ToNurbsCurve();
      if (a == null || b == null) return null;
      return NurbsSurface.FromCurves(a, b, (pa, pb) => pa + (pb - _basePoint));
    }
  }
}
