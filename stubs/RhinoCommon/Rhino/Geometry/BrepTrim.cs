// Stand-in for the host SDK: Rhino.Geometry.BrepTrim, a curve in a face's parameter space that runs
// along an edge (or a singular side) of the face.
using System;

namespace Rhino.Geometry
{
  public class BrepTrim : Curve
  {
    readonly Brep _brep;
    readonly Curve _uv;

    internal BrepTrim(Brep brep, int index, BrepLoop loop, BrepEdge edge, Curve uv, BrepTrimType type)
    {
      _brep = brep;
      TrimIndex = index;
      Loop = loop;
      Edge = edge;
      _uv = uv;
      TrimType = type;
    }

    public Brep Brep => _brep;
    public int TrimIndex { get; }
    public BrepLoop Loop { get; }
    public BrepFace Face => Loop.Face;
    public BrepEdge Edge { get; }
    public Curve TrimCurve => _uv;
    public BrepTrimType TrimType { get; internal set; }
    public IsoStatus IsoStatus
    {
      get
      {
        // Only the end points are compared, with a fixed 1e-9 slack, so a curved trim whose ends
        // share a coordinate still counts as iso; RhinoCommon judges the whole trim curve.
        var a = _uv.PointAtStart; var b = _uv.PointAtEnd;
        var du = Face.Domain(0); var dv = Face.Domain(1);
        const double e = 1e-9;
        if (Math.Abs(a.Y - b.Y) <= e && Math.Abs(a.Y - dv.T0) <= e) return IsoStatus.South;
        if (Math.Abs(a.Y - b.Y) <= e && Math.Abs(a.Y - dv.T1) <= e) return IsoStatus.North;
        if (Math.Abs(a.X - b.X) <= e && Math.Abs(a.X - du.T0) <= e) return IsoStatus.West;
        if (Math.Abs(a.X - b.X) <= e && Math.Abs(a.X - du.T1) <= e) return IsoStatus.East;
        if (Math.Abs(a.X - b.X) <= e) return IsoStatus.X;
        if (Math.Abs(a.Y - b.Y) <= e) return IsoStatus.Y;
        return IsoStatus.None;
      }
    }
    public ComponentIndex ComponentIndex() => new ComponentIndex(ComponentIndexType.BrepTrim, TrimIndex);

    public override Interval Domain
    {
      get => _uv.Domain;
      set => _uv.Domain = value;
    }
    public override int Degree => _uv.Degree;
    internal override void Evaluate(double t, out Point3d point, out Vector3d d1, out Vector3d d2) => _uv.Evaluate(t, out point, out d1, out d2);
    internal override double[] SpanParameters() => _uv.SpanParameters();
    public override bool Reverse() => false;
    internal override Curve TrimInternal(double t0, double t1) => _uv.Trim(t0, t1);
    public override bool Transform(Transform xform) => false;
    public override GeometryBase Duplicate() => _uv.DuplicateCurve();
    public override NurbsCurve ToNurbsCurve() => _uv.ToNurbsCurve();
  }
}
