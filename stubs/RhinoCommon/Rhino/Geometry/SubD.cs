// Stand-in for the host SDK: Rhino.Geometry.SubD. Keeps its control net (a mesh) with vertices, edges
// and faces built from it. Subdivision and everything that needs the limit surface (breps, surface
// meshes, evaluation, closest points, creation from surfaces, sweeps and lofts, joining) is a plain
// stand-in returning null, false or zero.
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
  public class SubD : GeometryBase
  {
    internal Mesh ControlNet;
    internal List<SubDVertex> _vertices;
    internal List<SubDEdge> _edges;
    internal List<SubDFace> _faces;

    public SubD() { SetNet(new Mesh()); }

    internal void SetNet(Mesh net)
    {
      ControlNet = net;
      var t = net.Topo;
      _vertices = t.TopoPoints.Select((p, i) => new SubDVertex(this, (uint)(i + 1), p)).ToList();
      for (int i = 0; i < _vertices.Count - 1; i++) _vertices[i].Next = _vertices[i + 1];
      _edges = t.Edges.Select((e, i) => new SubDEdge(this, (uint)(i + 1), _vertices[e.a], _vertices[e.b])).ToList();
      _faces = new List<SubDFace>();
      for (int fi = 0; fi < net._f.Count; fi++)
      {
        var f = net._f[fi];
        var corners = (f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C }).Select(v => _vertices[t.VertexToTopo[v]]).ToArray();
        var edges = t.FaceEdges[fi].Select(e => _edges[e]).ToArray();
        var face = new SubDFace(this, (uint)(fi + 1), corners, edges);
        _faces.Add(face);
        foreach (var e in edges) e._faces.Add(face);
      }
      foreach (var e in _edges) { e.VertexFrom._edges.Add(e); e.VertexTo._edges.Add(e); }
    }

    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.SubD;
    public override bool IsValid => !Disposed && _faces.Count > 0;
    public SubDVertexList Vertices => new SubDVertexList(this);
    public SubDEdgeList Edges => new SubDEdgeList(this);
    public SubDFaceList Faces => new SubDFaceList(this);
    public bool IsSolid => ControlNet.IsClosed;

    public static SubD CreateFromMesh(Mesh mesh) => CreateFromMesh(mesh, null);

    /// <summary>
    /// The options argument is ignored in this stub, so every vertex and edge keeps its default
    /// Smooth tag. RhinoCommon applies the options' crease and corner tests when it tags the new
    /// SubD.
    /// </summary>
    public static SubD CreateFromMesh(Mesh mesh, SubDCreationOptions options)
    {
      if (mesh == null || mesh.Faces.Count == 0) return null;
      var s = new SubD();
      var net = mesh.DuplicateMesh();
      net.Vertices.CombineIdentical(true, true);
      s.SetNet(net);
      return s;
    }

    public override bool Transform(Transform xform)
    {
      ControlNet.Transform(xform);
      SetNet(ControlNet);
      return true;
    }

    public override BoundingBox GetBoundingBox(bool accurate) => ControlNet.GetBoundingBox(accurate);

    public override GeometryBase Duplicate()
    {
      var s = new SubD();
      s.SetNet(ControlNet.DuplicateMesh());
      CopyUserStrings(s);
      return s;
    }

    internal override string JsonData() => $"{{\"type\":\"SubD\",\"controlNet\":{ControlNet.JsonData()}}}";

    public bool Flip()
    {
      ControlNet.Flip(true, true, true);
      SetNet(ControlNet);
      return true;
    }

    /// <summary>
    /// This stub returns straight lines between control net points and ignores clampEnds.
    /// RhinoCommon returns the edges' curves on the limit surface. The sharpOnly filter keeps no
    /// edge here, because the parameterless GetSharpness gives a zero interval for every edge.
    /// </summary>
    public Curve[] DuplicateEdgeCurves() => DuplicateEdgeCurves(false, false, false, false, false, false);

    /// <summary>Control net edges, filtered: boundary (one face) or interior, smooth or sharp, creases.</summary>
    public Curve[] DuplicateEdgeCurves(bool boundaryOnly, bool interiorOnly, bool smoothOnly, bool sharpOnly, bool creaseOnly, bool clampEnds)
      => _edges.Where(e => (!boundaryOnly || e.FaceCount == 1) && (!interiorOnly || e.FaceCount >= 2)
          && (!smoothOnly || e.Tag == SubDEdgeTag.Smooth) && (!sharpOnly || e.GetSharpness().T0 > 0 || e.GetSharpness().T1 > 0)
          && (!creaseOnly || e.Tag == SubDEdgeTag.Crease))
        .Select(e => (Curve)new LineCurve(e.VertexFrom.ControlNetPoint, e.VertexTo.ControlNetPoint)).ToArray();

    public void UpdateSurfaceMeshCache(bool lazyUpdate) { }
    public void ClearEvaluationCache() { }
    /// <summary>
    /// This stub always returns 0 and changes nothing. RhinoCommon recomputes the tags and
    /// coefficients and returns how many components changed.
    /// </summary>
    public uint UpdateAllTagsAndSectorCoefficients() => 0;

    #region limit surface stand-ins
    public enum ExtraordinaryVertexCurvature { Limit = 0, SubDBilinear = 1 }

    public bool Subdivide(int count) => false;
    public bool Evaluate(SubDComponentParameter parameter, out Point3d point) { point = Point3d.Unset; return false; }
    public bool Evaluate(SubDComponentParameter parameter, out Point3d point, out Vector3d normal) { point = Point3d.Unset; normal = Vector3d.Unset; return false; }
    public bool Evaluate(SubDComponentParameter parameter, out Point3d point, out Vector3d sDerivative, out Vector3d tDerivative, out Vector3d normal)
    { point = Point3d.Unset; sDerivative = tDerivative = normal = Vector3d.Unset; return false; }
    public bool EvaluateCurvature(SubDComponentParameter parameter, ExtraordinaryVertexCurvature extraordinaryVertexCurvature, out SurfaceCurvature curvature) { curvature = null; return false; }
    public bool ClosestPoints(IEnumerable<Point3d> testPoints, out Point3d[] points, out SubDComponentParameter[] parameters, double maximumDistance)
    { points = null; parameters = null; return false; }
    public Brep ToBrep() => null;
    public Brep ToBrep(SubDToBrepOptions options) => null;
    public bool InterpolateSurfacePoints(Point3d[] surfacePoints) => false;

    /// <summary>Sets the sharpness of the edges with these ids; returns how many were found.</summary>
    public int SetEdgeSharpness(IEnumerable<int> edgeIds, SubDEdgeSharpness sharpness, bool endAtEdgeVertexTag)
    {
      int count = 0;
      foreach (var id in edgeIds)
      {
        var edge = Edges.Find(id);
        if (edge == null) continue;
        edge._sharpness = sharpness;
        count++;
      }
      return count;
    }
    public Point3d ClosestPoint(Point3d testPoint) => Point3d.Unset;
    public bool ClosestPoint(Point3d testPoint, out Point3d point, out SubDComponentParameter parameter) { point = Point3d.Unset; parameter = SubDComponentParameter.Unset; return false; }
    public bool ClosestPoints(Point3d testPoint, out Point3d[] points) { points = new Point3d[0]; return false; }
    public static SubD CreateFromSurface(Surface surface, SubDFromSurfaceMethods method, bool corners) => null;
    public static SubD CreateFromCylinder(Cylinder cylinder, uint circumferenceFaceCount, uint heightFaceCount, SubDEndCapStyle endCapStyle, SubDEdgeTag endCapEdgeTag, SubDComponentLocation radiusLocation) => null;
    public static SubD CreateFromSweep(NurbsCurve rail1, IEnumerable<NurbsCurve> shapes, bool closed, bool addCorners, bool roadlikeFrame, Vector3d roadlikeNormal) => null;
    public static SubD CreateFromSweep(NurbsCurve rail1, NurbsCurve rail2, IEnumerable<NurbsCurve> shapes, bool closed, bool addCorners) => null;
    public static SubD CreateFromLoft(IEnumerable<NurbsCurve> curves, bool closed, bool addCorners, bool addCreases, int divisions) => null;
    public static SubD[] JoinSubDs(IEnumerable<SubD> subdsToJoin, double tolerance, bool joinedEdgesAreCreases) => null;
    public static SubD[] JoinSubDs(IEnumerable<SubD> subdsToJoin, double tolerance, bool joinedEdgesAreCreases, bool preserveSymmetry) => null;
    #endregion
  }
}
