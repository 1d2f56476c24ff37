// Stand-in for the host SDK: Rhino.Geometry.Extrusion, a planar profile curve swept straight along its
// plane's normal, optionally capped. Evaluation, the brep form (side faces plus planar caps) and
// transforms are plain math.
namespace Rhino.Geometry
{
  public class Extrusion : Surface
  {
    Curve _profile;
    Vector3d _path;
    bool _capped;

    Extrusion(Curve profile, Vector3d path, bool capped) { _profile = profile; _path = path; _capped = capped; }

    /// <summary>The profile swept by height along its plane's normal; null for a curve that is not planar.</summary>
    public static Extrusion Create(Curve planarCurve, double height, bool cap)
    {
      if (planarCurve == null || !planarCurve.TryGetPlane(out var plane, 1e-6) || height == 0) return null;
      return new Extrusion(planarCurve.DuplicateCurve(), plane.ZAxis * height, cap && planarCurve.IsClosed);
    }

    public int ProfileCount => 1;
    public int CapCount => _capped ? 2 : 0;
    public Point3d PathStart => _profile.PointAtStart;
    public Point3d PathEnd => _profile.PointAtStart + _path;
    public new bool IsSolid => _capped;

    internal override void Evaluate(double u, double v, out Point3d point, out Vector3d du, out Vector3d dv)
    {
      _profile.Evaluate(u, out var p, out var d1, out _);
      point = p + v * _path;
      du = d1;
      dv = _path;
    }

    internal override Interval GetDomain(int direction) => direction == 0 ? _profile.Domain : new Interval(0, 1);
    internal override void SetDomainInternal(int direction, Interval domain) { if (direction == 0) _profile.Domain = domain; }
    internal override double[] SpanParameters(int direction) => direction == 0 ? _profile.SpanParameters() : new[] { 0.0, 1.0 };
    public override int Degree(int direction) => direction == 0 ? _profile.Degree : 1;

    public Brep ToBrep() => ToBrep(false);

    public Brep ToBrep(bool splitKinkyFaces)
    {
      var side = Brep.CreateFromSurface(CreateExtrusion(_profile, _path));
      if (side == null || !_capped) return side;
      return side.CapPlanarHoles(1e-6) ?? side;
    }

    public override bool Transform(Transform xform)
    {
      var start = _profile.PointAtStart;
      var end = start + _path;
      _profile.Transform(xform);
      start.Transform(xform);
      end.Transform(xform);
      _path = end - start;
      return true;
    }

    public override GeometryBase Duplicate()
    {
      var dup = new Extrusion(_profile.DuplicateCurve(), _path, _capped);
      CopyUserStrings(dup);
      return dup;
    }

    public override NurbsSurface ToNurbsSurface() => CreateExtrusion(_profile, _path) as NurbsSurface;
  }
}
