// Stand-in for the host SDK: Rhino.Geometry.BrepFace, a face of a Brep: its surface, possibly trimmed
// by planar boundary loops. Evaluation is the surface's; point-on-face tests use the loops' parameter
// space polygons. Meshing, splitting, shrinking, changing the surface and rebuilding edges are plain
// stand-ins returning null or false.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
  public class BrepFace : Surface
  {
    readonly Brep _brep;
    readonly Brep.FaceRecipe _recipe;
    internal readonly List<BrepLoop> _loops = new List<BrepLoop>();

    internal BrepFace(Brep brep, int index, Brep.FaceRecipe recipe)
    {
      _brep = brep;
      FaceIndex = index;
      _recipe = recipe;
    }

    public Brep Brep => _brep;
    public int FaceIndex { get; }
    public bool OrientationIsReversed
    {
      get => _recipe.Reversed;
      set => _recipe.Reversed = value;
    }
    public BrepLoopList Loops => new BrepLoopList(_brep, _loops);
    public BrepLoop OuterLoop => _loops.FirstOrDefault(l => l.LoopType == BrepLoopType.Outer);
    public bool IsSurface => _recipe.Outer == null;
    /// <summary>
    /// Each face counts as having its own surface here; in RhinoCommon several faces may share one
    /// surface index.
    /// </summary>
    public int SurfaceIndex => FaceIndex;
    /// <summary>0: the face was not made by packing SubD faces (this stand-in makes no breps from SubDs).</summary>
    public uint PackId => 0;
    public uint ProxyBrepSubDFaceId => 0;
    public ComponentIndex ComponentIndex() => new ComponentIndex(ComponentIndexType.BrepFace, FaceIndex);

    public Surface UnderlyingSurface() => _recipe.Surface;
    public Surface DuplicateSurface() => (Surface)_recipe.Surface.Duplicate();

    public Brep DuplicateFace(bool duplicateMeshes)
    {
      return Brep.FromRecipes(new[] { _recipe.Copy() });
    }

    public int[] AdjacentEdges() => _brep._edges.Where(e => e._faces.Contains(FaceIndex)).Select(e => e.EdgeIndex).ToArray();
    public int[] AdjacentFaces() => _brep._edges.Where(e => e._faces.Contains(FaceIndex)).SelectMany(e => e._faces).Where(f => f != FaceIndex).Distinct().ToArray();

    /// <summary>Inside the outer loop and outside every inner loop (parameter space polygons).</summary>
    public PointFaceRelation IsPointOnFace(double u, double v)
    {
      // This stub never reports PointFaceRelation.Boundary, which RhinoCommon gives for points on
      // the face's edges.
      var du = Domain(0); var dv = Domain(1);
      if (!du.IncludesParameter(u) || !dv.IncludesParameter(v)) return PointFaceRelation.Exterior;
      if (IsSurface) return PointFaceRelation.Interior;
      foreach (var loop in _loops)
      {
        var poly = loop._trims.SelectMany(t => t.SamplePoints(4)).ToArray();
        var inside = PolygonContains(poly, u, v);
        if (loop.LoopType == BrepLoopType.Outer && !inside) return PointFaceRelation.Exterior;
        if (loop.LoopType == BrepLoopType.Inner && inside) return PointFaceRelation.Exterior;
      }
      return PointFaceRelation.Interior;
    }

    /// <summary>
    /// The tolerance is ignored in this stub; RhinoCommon uses it to decide when a point is on the
    /// boundary.
    /// </summary>
    public PointFaceRelation IsPointOnFace(double u, double v, double tolerance) => IsPointOnFace(u, v);

    internal bool ClosestPointOnFace(Point3d testPoint, out Point3d point, out double u, out double v)
    {
      ClosestPoint(testPoint, out u, out v);
      point = PointAt(u, v);
      if (IsPointOnFace(u, v) != PointFaceRelation.Exterior) return true;
      // outside the trimmed region: the nearest point of the face's edges
      double best = double.MaxValue;
      foreach (var e in AdjacentEdges().Select(i => _brep._edges[i]))
      {
        e.ClosestPoint(testPoint, out var t);
        var p = e.PointAt(t);
        if (p.DistanceTo(testPoint) < best) { best = p.DistanceTo(testPoint); point = p; }
      }
      ClosestPoint(point, out u, out v);
      return true;
    }

    public Interval[] TrimAwareIsoIntervals(int direction, double constantParameter)
    {
      var d = Domain(direction);
      // For a trimmed face this stub returns no intervals, while RhinoCommon returns the parts of
      // the isocurve's domain that lie inside the trims.
      return IsSurface ? new[] { d } : new Interval[0];
    }

    public Curve[] TrimAwareIsoCurve(int direction, double constantParameter)
    {
      // Likewise, a trimmed face yields no curves here instead of the isocurve pieces inside its
      // trims.
      if (!IsSurface) return new Curve[0];
      var c = IsoCurve(direction, constantParameter);
      return c == null ? new Curve[0] : new[] { c };
    }

    internal static bool PolygonContains(Point3d[] poly, double x, double y) => Curve.PolygonContains(poly, x, y);

    #region surface of the face
    internal override void Evaluate(double u, double v, out Point3d point, out Vector3d du, out Vector3d dv)
    {
      _recipe.Surface.Evaluate(u, v, out point, out du, out dv);
      if (_recipe.Reversed) du = -du;
    }
    internal override Interval GetDomain(int direction) => _recipe.Surface.GetDomain(direction);
    internal override void SetDomainInternal(int direction, Interval domain) { }
    internal override double[] SpanParameters(int direction) => _recipe.Surface.SpanParameters(direction);
    public override int Degree(int direction) => _recipe.Surface.Degree(direction);
    public override bool IsClosed(int direction) => _recipe.Surface.IsClosed(direction);
    public override bool TryGetPlane(out Plane plane, double tolerance)
    {
      var ok = _recipe.Surface.TryGetPlane(out plane, tolerance);
      if (ok && _recipe.Reversed) plane.Flip();
      return ok;
    }
    public override bool TryGetSphere(out Sphere sphere, double tolerance) => _recipe.Surface.TryGetSphere(out sphere, tolerance);
    public override bool TryGetCylinder(out Cylinder cylinder, double tolerance) => _recipe.Surface.TryGetCylinder(out cylinder, tolerance);
    public override Curve IsoCurve(int direction, double constantParameter) => _recipe.Surface.IsoCurve(direction, constantParameter);
    public override bool Transform(Transform xform) => false;
    public override GeometryBase Duplicate() => DuplicateFace(false);
    public override BoundingBox GetBoundingBox(bool accurate)
    {
      if (IsSurface) return _recipe.Surface.GetBoundingBox(accurate);
      var box = BoundingBox.Empty;
      foreach (var e in AdjacentEdges()) box.Union(_brep._edges[e].GetBoundingBox(accurate));
      return box;
    }
    public override NurbsSurface ToNurbsSurface() => _recipe.Surface.ToNurbsSurface();
    public new Brep ToBrep() => DuplicateFace(false);
    #endregion

    #region kernel stand-ins
    public Mesh GetMesh(MeshType meshType) => null;
    public bool SetMesh(MeshType meshType, Mesh mesh) => false;
    public bool ShrinkSurfaceToEdge() => false;
    public bool ChangeSurface(int surfaceIndex) => false;
    public bool RebuildEdges(double tolerance, bool rebuildSharedEdges, bool rebuildVertices) => false;
    public Brep Split(IEnumerable<Curve> curves, double tolerance) => null;
    #endregion
  }
}
