// Stand-in for the host SDK: Rhino.Geometry.BrepEdge, a curve shared by the faces of a Brep that meet
// along it. Evaluation is the edge curve's; smoothness compares the face normals along the edge; the
// concavity test is a plain stand-in.
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public class BrepEdge : Curve
  {
    readonly Brep _brep;
    readonly Curve _curve;
    internal readonly List<int> _faces = new List<int>();
    internal readonly List<int> _trims = new List<int>();

    internal BrepEdge(Brep brep, int index, Curve curve, BrepVertex start, BrepVertex end)
    {
      _brep = brep;
      EdgeIndex = index;
      _curve = curve;
      StartVertex = start;
      EndVertex = end;
    }

    public Brep Brep => _brep;
    public int EdgeIndex { get; }
    public BrepVertex StartVertex { get; }
    public BrepVertex EndVertex { get; }
    public Curve EdgeCurve => _curve;
    /// <summary>
    /// Always zero in this stub, while RhinoCommon reports the edge's own tolerance.
    /// </summary>
    public double Tolerance => 0.0;
    public int[] AdjacentFaces() => _faces.ToArray();
    public int[] TrimIndices() => _trims.ToArray();
    public int TrimCount => _trims.Count;
    public BrepTrim Trim(int index) => _brep._trims[_trims[index]];

    /// <summary>
    /// Unlike RhinoCommon, faces are counted once for each trim, so a seam edge that meets one face
    /// twice counts as Interior.
    /// </summary>
    public EdgeAdjacency Valence => _faces.Count switch
    {
      0 => EdgeAdjacency.None,
      1 => EdgeAdjacency.Naked,
      2 => EdgeAdjacency.Interior,
      _ => EdgeAdjacency.NonManifold,
    };

    public ComponentIndex ComponentIndex() => new ComponentIndex(ComponentIndexType.BrepEdge, EdgeIndex);

    /// <summary>Stand-in: reports None.</summary>
    public Concavity ConcavityAt(double t, double tolerance) => Concavity.None;

    public bool IsSmoothManifoldEdge() => IsSmoothManifoldEdge(RhinoMath.ToRadians(1.0));

    /// <summary>Two faces whose normals agree within the angle at sampled points of the edge.</summary>
    public bool IsSmoothManifoldEdge(double angleToleranceRadians)
    {
      if (_faces.Count != 2 || _faces[0] == _faces[1]) return false;
      var f0 = _brep._faces[_faces[0]]; var f1 = _brep._faces[_faces[1]];
      foreach (var s in new[] { 0.1, 0.3, 0.5, 0.7, 0.9 })
      {
        var p = PointAt(Domain.ParameterAt(s));
        f0.ClosestPoint(p, out var u0, out var v0);
        f1.ClosestPoint(p, out var u1, out var v1);
        if (Vector3d.VectorAngle(f0.NormalAt(u0, v0), f1.NormalAt(u1, v1)) > angleToleranceRadians) return false;
      }
      return true;
    }

    public override Interval Domain
    {
      get => _curve.Domain;
      set => _curve.Domain = value;
    }
    public override int Degree => _curve.Degree;
    public override bool IsClosed => _curve.IsClosed;
    internal override void Evaluate(double t, out Point3d point, out Vector3d d1, out Vector3d d2) => _curve.Evaluate(t, out point, out d1, out d2);
    internal override double[] SpanParameters() => _curve.SpanParameters();
    public override bool Reverse() => false;
    public override bool TryGetPolyline(out Polyline polyline) => _curve.TryGetPolyline(out polyline);
    public override bool TryGetArc(out Arc arc, double tolerance) => _curve.TryGetArc(out arc, tolerance);
    public override bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance) => _curve.ClosestPoint(testPoint, out t, maximumDistance);
    public override double GetLength(Interval subdomain) => _curve.GetLength(subdomain);
    internal override Curve TrimInternal(double t0, double t1) => _curve.Trim(t0, t1);
    public override bool Transform(Transform xform) => false;
    public override GeometryBase Duplicate() => _curve.DuplicateCurve();
    public override BoundingBox GetBoundingBox(bool accurate) => _curve.GetBoundingBox(accurate);
    public override NurbsCurve ToNurbsCurve() => _curve.ToNurbsCurve();
  }
}
