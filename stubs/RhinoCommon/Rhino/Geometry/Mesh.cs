// Stand-in for the host SDK: Rhino.Geometry.Mesh. Keeps vertices, faces, vertex and face normals,
// vertex colours, texture coordinates and ngons; topology (welded vertices and edges), the primitive
// constructors (plane, box, sphere, ico/quad sphere, torus, closed polyline), normals, closest point,
// point containment, naked edges, disjoint pieces, 3D convex hulls and transforms are real. Kernel algorithms (booleans,
// remeshing, reduction, hole filling, healing, brep and surface meshing, SubD limit surfaces,
// isosurfaces, thickness, self intersections, curvature, outlines, welding at an angle) are a plain stand-in returning null,
// false, zero or an empty array.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
  public class Mesh : GeometryBase
  {
    internal readonly List<Point3d> _v = new List<Point3d>();
    internal readonly List<MeshFace> _f = new List<MeshFace>();
    internal readonly List<Vector3f> _n = new List<Vector3f>();
    internal readonly List<Vector3f> _fn = new List<Vector3f>();
    internal readonly List<Color> _c = new List<Color>();
    internal readonly List<Point2f> _tc = new List<Point2f>();
    internal readonly List<MeshNgon> _ngons = new List<MeshNgon>();
    internal bool _doublePrecision;
    Topology _topology;

    public Mesh() { }

    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.Mesh;

    /// <summary>
    /// Each access builds a new list wrapper over the same data, so two reads are never the same
    /// object; the host hands back one cached list per mesh. Reads and writes through either reach
    /// the same vertices, faces and other data.
    /// </summary>
    public MeshVertexList Vertices => new MeshVertexList(this);
    public MeshFaceList Faces => new MeshFaceList(this);
    public MeshVertexNormalList Normals => new MeshVertexNormalList(this);
    public MeshFaceNormalList FaceNormals => new MeshFaceNormalList(this);
    public MeshVertexColorList VertexColors => new MeshVertexColorList(this);
    public MeshTextureCoordinateList TextureCoordinates => new MeshTextureCoordinateList(this);
    public MeshTopologyVertexList TopologyVertices => new MeshTopologyVertexList(this);
    public MeshTopologyEdgeList TopologyEdges => new MeshTopologyEdgeList(this);
    public MeshNgonList Ngons => new MeshNgonList(this);

    public override bool IsValid => !Disposed && _v.Count > 0 && _f.Count > 0 && _f.All(f => FaceIsValid(f));

    bool FaceIsValid(MeshFace f)
    {
      int n = _v.Count;
      bool ok = f.A >= 0 && f.A < n && f.B >= 0 && f.B < n && f.C >= 0 && f.C < n && f.D >= 0 && f.D < n;
      return ok && f.A != f.B && f.B != f.C && f.A != f.C;
    }

    internal void Changed() => _topology = null;

    #region topology
    internal sealed class Topology
    {
      public int[] VertexToTopo;
      public List<List<int>> TopoToVertices = new List<List<int>>();
      public List<Point3d> TopoPoints = new List<Point3d>();
      public List<(int a, int b)> Edges = new List<(int, int)>();
      public List<List<int>> EdgeFaces = new List<List<int>>();
      public List<int[]> FaceEdges = new List<int[]>();
      public Dictionary<(int, int), int> EdgeIndex = new Dictionary<(int, int), int>();
      public List<List<int>> TopoEdges = new List<List<int>>();
    }

    internal Topology Topo
    {
      get
      {
        if (_topology != null) return _topology;
        var t = new Topology { VertexToTopo = new int[_v.Count] };
        var map = new Dictionary<(double, double, double), int>();
        for (int i = 0; i < _v.Count; i++)
        {
          var p = _v[i];
          var key = _doublePrecision ? (p.X, p.Y, p.Z) : ((double)(float)p.X, (double)(float)p.Y, (double)(float)p.Z);
          if (!map.TryGetValue(key, out var ti))
          {
            ti = t.TopoPoints.Count;
            map[key] = ti;
            t.TopoPoints.Add(p);
            t.TopoToVertices.Add(new List<int>());
            t.TopoEdges.Add(new List<int>());
          }
          t.VertexToTopo[i] = ti;
          t.TopoToVertices[ti].Add(i);
        }
        for (int fi = 0; fi < _f.Count; fi++)
        {
          var f = _f[fi];
          var corners = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
          var fe = new int[corners.Length];
          for (int k = 0; k < corners.Length; k++)
          {
            int a = t.VertexToTopo[corners[k]], b = t.VertexToTopo[corners[(k + 1) % corners.Length]];
            var key = a < b ? (a, b) : (b, a);
            if (!t.EdgeIndex.TryGetValue(key, out var ei))
            {
              ei = t.Edges.Count;
              t.EdgeIndex[key] = ei;
              t.Edges.Add(key);
              t.EdgeFaces.Add(new List<int>());
              t.TopoEdges[key.Item1].Add(ei);
              t.TopoEdges[key.Item2].Add(ei);
            }
            t.EdgeFaces[ei].Add(fi);
            fe[k] = ei;
          }
          t.FaceEdges.Add(fe);
        }
        return _topology = t;
      }
    }
    #endregion

    #region basic operations
    public Mesh DuplicateMesh()
    {
      var m = new Mesh();
      m._v.AddRange(_v); m._f.AddRange(_f); m._n.AddRange(_n); m._fn.AddRange(_fn); m._c.AddRange(_c); m._tc.AddRange(_tc);
      m._ngons.AddRange(_ngons.Select(g => g.Duplicate()));
      m._doublePrecision = _doublePrecision;
      CopyUserStrings(m);
      return m;
    }

    public override GeometryBase Duplicate() => DuplicateMesh();

    /// <summary>JSON of vertices, faces (quads as four indices, triangles with the third repeated), normals, colours and texture coordinates.</summary>
    internal override string JsonData()
      => $"{{\"type\":\"Mesh\",\"vertices\":{JsonNumbers(_v.SelectMany(p => new[] { p.X, p.Y, p.Z }))},\"faces\":{JsonNumbers(_f.SelectMany(f => new double[] { f.A, f.B, f.C, f.D }))}," +
         $"\"normals\":{JsonNumbers(_n.SelectMany(n => new double[] { n.X, n.Y, n.Z }))},\"colors\":{JsonNumbers(_c.Select(c => (double)c.ToArgb()))}," +
         $"\"textureCoordinates\":{JsonNumbers(_tc.SelectMany(t => new double[] { t.X, t.Y }))}}}";

    public void Append(Mesh other)
    {
      if (other == null) return;
      int offset = _v.Count;
      int faceOffset = _f.Count;
      bool normals = _n.Count == _v.Count && other._n.Count == other._v.Count;
      bool colors = _c.Count == _v.Count && other._c.Count == other._v.Count;
      bool tcs = _tc.Count == _v.Count && other._tc.Count == other._v.Count;
      if (_v.Count == 0) { normals = other._n.Count == other._v.Count; colors = other._c.Count == other._v.Count; tcs = other._tc.Count == other._v.Count; }
      if (!normals) _n.Clear();
      if (!colors) _c.Clear();
      if (!tcs) _tc.Clear();
      _v.AddRange(other._v);
      foreach (var f in other._f) _f.Add(f.IsQuad ? new MeshFace(f.A + offset, f.B + offset, f.C + offset, f.D + offset) : new MeshFace(f.A + offset, f.B + offset, f.C + offset));
      if (normals) _n.AddRange(other._n);
      if (colors) _c.AddRange(other._c);
      if (tcs) _tc.AddRange(other._tc);
      _fn.Clear();
      foreach (var g in other._ngons) _ngons.Add(MeshNgon.Create(g.BoundaryVertexIndexList().Select(i => (int)i + offset).ToList(), g.FaceIndexList().Select(i => (int)i + faceOffset).ToList()));
      Changed();
    }

    public void Append(IEnumerable<Mesh> meshes)
    {
      foreach (var m in meshes) Append(m);
    }

    public override bool Transform(Transform xform)
    {
      for (int i = 0; i < _v.Count; i++) { var p = _v[i]; p.Transform(xform); _v[i] = p; }
      for (int i = 0; i < _n.Count; i++) { var n = new Vector3d(_n[i].X, _n[i].Y, _n[i].Z); n.Transform(xform); n.Unitize(); _n[i] = new Vector3f((float)n.X, (float)n.Y, (float)n.Z); }
      if (_fn.Count > 0) FaceNormals.ComputeFaceNormals();
      Changed();
      return true;
    }

    public override BoundingBox GetBoundingBox(bool accurate) => _v.Count == 0 ? BoundingBox.Empty : new BoundingBox(_v);

    public void RebuildNormals()
    {
      _n.Clear(); _fn.Clear();
      FaceNormals.ComputeFaceNormals();
      Normals.ComputeNormals();
    }

    internal Vector3d FaceNormal(MeshFace f)
    {
      Vector3d n;
      if (f.IsQuad) n = Vector3d.CrossProduct(_v[f.C] - _v[f.A], _v[f.D] - _v[f.B]);
      else n = Vector3d.CrossProduct(_v[f.B] - _v[f.A], _v[f.C] - _v[f.A]);
      n.Unitize();
      return n;
    }

    public bool Compact()
    {
      Faces.CullDegenerateFaces();
      Vertices.CullUnused();
      return true;
    }

    public void Flip(bool vertexNormals, bool faceNormals, bool faceOrientation) => Flip(vertexNormals, faceNormals, faceOrientation, false);

    /// <summary>
    /// ngonsBoundaryDirection is ignored, so ngons keep their boundary order even when the faces
    /// are flipped. The host reverses the ngon boundaries when it is true.
    /// </summary>
    public void Flip(bool vertexNormals, bool faceNormals, bool faceOrientation, bool ngonsBoundaryDirection)
    {
      if (vertexNormals) for (int i = 0; i < _n.Count; i++) _n[i] = new Vector3f(-_n[i].X, -_n[i].Y, -_n[i].Z);
      if (faceNormals) for (int i = 0; i < _fn.Count; i++) _fn[i] = new Vector3f(-_fn[i].X, -_fn[i].Y, -_fn[i].Z);
      if (faceOrientation)
      {
        for (int i = 0; i < _f.Count; i++)
        {
          var f = _f[i];
          _f[i] = f.IsQuad ? new MeshFace(f.A, f.D, f.C, f.B) : new MeshFace(f.A, f.C, f.B);
        }
        Changed();
      }
    }

    public bool IsClosed => _f.Count > 0 && Topo.EdgeFaces.All(l => l.Count >= 2);
    public bool IsManifold() => Topo.EdgeFaces.All(l => l.Count <= 2);
    public bool IsSolid => IsClosed && IsManifold() && IsOriented();

    bool IsOriented()
    {
      var t = Topo;
      for (int e = 0; e < t.Edges.Count; e++)
      {
        if (t.EdgeFaces[e].Count != 2) continue;
        if (EdgeDirection(t.EdgeFaces[e][0], e) == EdgeDirection(t.EdgeFaces[e][1], e)) return false;
      }
      return true;
    }

    /// <summary>True when the face runs along the edge from its first to its second topology vertex.</summary>
    internal bool EdgeDirection(int faceIndex, int edgeIndex)
    {
      var t = Topo;
      var f = _f[faceIndex];
      var corners = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
      var (a, b) = t.Edges[edgeIndex];
      for (int k = 0; k < corners.Length; k++)
      {
        int p = t.VertexToTopo[corners[k]], q = t.VertexToTopo[corners[(k + 1) % corners.Length]];
        if (p == a && q == b) return true;
        if (p == b && q == a) return false;
      }
      return true;
    }

    /// <summary>+1 when a closed mesh's faces point out (positive signed volume), -1 when in, 0 otherwise.</summary>
    public int SolidOrientation()
    {
      // Only closure is checked, so a closed mesh that is non-manifold or inconsistently oriented
      // still gets +1 or -1 from the sign of its volume. The host gives 0 for any mesh that is not
      // solid.
      if (!IsClosed) return 0;
      double vol = 0;
      foreach (var f in _f)
      {
        vol += Signed(_v[f.A], _v[f.B], _v[f.C]);
        if (f.IsQuad) vol += Signed(_v[f.A], _v[f.C], _v[f.D]);
      }
      return vol > 0 ? 1 : vol < 0 ? -1 : 0;
    }

    static double Signed(Point3d a, Point3d b, Point3d c) => new Vector3d(a) * Vector3d.CrossProduct(new Vector3d(b), new Vector3d(c)) / 6.0;

    #endregion

    #region closest point and containment
    static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c, out double u, out double v, out double w)
    {
      // barycentric closest point (Ericson, Real-Time Collision Detection 5.1.5)
      var ab = b - a; var ac = c - a; var ap = p - a;
      double d1 = ab * ap, d2 = ac * ap;
      if (d1 <= 0 && d2 <= 0) { u = 1; v = 0; w = 0; return a; }
      var bp = p - b; double d3 = ab * bp, d4 = ac * bp;
      if (d3 >= 0 && d4 <= d3) { u = 0; v = 1; w = 0; return b; }
      double vc = d1 * d4 - d3 * d2;
      if (vc <= 0 && d1 >= 0 && d3 <= 0) { var t = d1 / (d1 - d3); u = 1 - t; v = t; w = 0; return a + t * ab; }
      var cp = p - c; double d5 = ab * cp, d6 = ac * cp;
      if (d6 >= 0 && d5 <= d6) { u = 0; v = 0; w = 1; return c; }
      double vb = d5 * d2 - d1 * d6;
      if (vb <= 0 && d2 >= 0 && d6 <= 0) { var t = d2 / (d2 - d6); u = 1 - t; v = 0; w = t; return a + t * ac; }
      double va = d3 * d6 - d5 * d4;
      if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0) { var t = (d4 - d3) / ((d4 - d3) + (d5 - d6)); u = 0; v = 1 - t; w = t; return b + t * (c - b); }
      double denom = 1 / (va + vb + vc);
      v = vb * denom; w = vc * denom; u = 1 - v - w;
      return a + ab * v + ac * w;
    }

    public MeshPoint ClosestMeshPoint(Point3d testPoint, double maximumDistance)
    {
      MeshPoint best = null;
      double bestD = double.MaxValue;
      for (int fi = 0; fi < _f.Count; fi++)
      {
        var f = _f[fi];
        var p = ClosestOnTriangle(testPoint, _v[f.A], _v[f.B], _v[f.C], out var u, out var v, out var w);
        var d = p.DistanceTo(testPoint);
        if (d < bestD) { bestD = d; best = new MeshPoint(this, fi, p, new[] { u, v, w, 0.0 }, 'A'); }
        if (f.IsQuad)
        {
          p = ClosestOnTriangle(testPoint, _v[f.A], _v[f.C], _v[f.D], out u, out v, out w);
          d = p.DistanceTo(testPoint);
          if (d < bestD) { bestD = d; best = new MeshPoint(this, fi, p, new[] { u, 0.0, v, w }, 'B'); }
        }
      }
      if (best == null || (maximumDistance > 0 && bestD > maximumDistance)) return null;
      return best;
    }

    public Point3d ClosestPoint(Point3d testPoint) => ClosestMeshPoint(testPoint, 0.0)?.Point ?? Point3d.Unset;

    public int ClosestPoint(Point3d testPoint, out Point3d pointOnMesh, double maximumDistance)
    {
      var mp = ClosestMeshPoint(testPoint, maximumDistance);
      pointOnMesh = mp?.Point ?? Point3d.Unset;
      return mp?.FaceIndex ?? -1;
    }

    public int ClosestPoint(Point3d testPoint, out Point3d pointOnMesh, out Vector3d normalAtPoint, double maximumDistance)
    {
      var mp = ClosestMeshPoint(testPoint, maximumDistance);
      pointOnMesh = mp?.Point ?? Point3d.Unset;
      normalAtPoint = mp == null ? Vector3d.Unset : NormalAt(mp);
      return mp?.FaceIndex ?? -1;
    }

    public Point3d PointAt(MeshPoint meshPoint) => PointAt(meshPoint.FaceIndex, meshPoint.T[0], meshPoint.T[1], meshPoint.T[2], meshPoint.T[3]);

    public Point3d PointAt(int faceIndex, double t0, double t1, double t2, double t3)
    {
      var f = _f[faceIndex];
      var v = t0 * new Vector3d(_v[f.A]) + t1 * new Vector3d(_v[f.B]) + t2 * new Vector3d(_v[f.C]) + (f.IsQuad ? t3 * new Vector3d(_v[f.D]) : Vector3d.Zero);
      return new Point3d(v.X, v.Y, v.Z);
    }

    public Vector3d NormalAt(MeshPoint meshPoint) => NormalAt(meshPoint.FaceIndex, meshPoint.T[0], meshPoint.T[1], meshPoint.T[2], meshPoint.T[3]);

    public Vector3d NormalAt(int faceIndex, double t0, double t1, double t2, double t3)
    {
      var f = _f[faceIndex];
      if (_n.Count != _v.Count) return FaceNormal(f);
      Vector3d N(int i) => new Vector3d(_n[i].X, _n[i].Y, _n[i].Z);
      var n = t0 * N(f.A) + t1 * N(f.B) + t2 * N(f.C) + (f.IsQuad ? t3 * N(f.D) : Vector3d.Zero);
      n.Unitize();
      return n;
    }

    public Color ColorAt(int faceIndex, double t0, double t1, double t2, double t3)
    {
      if (_c.Count != _v.Count) return Color.Transparent;
      var f = _f[faceIndex];
      double Mix(Func<Color, int> ch) => t0 * ch(_c[f.A]) + t1 * ch(_c[f.B]) + t2 * ch(_c[f.C]) + (f.IsQuad ? t3 * ch(_c[f.D]) : 0);
      int C(double x) => Math.Max(0, Math.Min(255, (int)Math.Round(x)));
      return Color.FromArgb(C(Mix(c => c.A)), C(Mix(c => c.R)), C(Mix(c => c.G)), C(Mix(c => c.B)));
    }

    /// <summary>Parity of the crossings of a ray from the point (closed meshes only).</summary>
    public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn)
    {
      if (!IsClosed) return false;
      var mp = ClosestMeshPoint(point, 0.0);
      if (mp != null && mp.Point.DistanceTo(point) <= tolerance) return !strictlyIn;
      var dir = new Vector3d(0.5773, 0.5774, 0.5775);
      int hits = 0;
      foreach (var f in _f)
      {
        if (RayTriangle(point, dir, _v[f.A], _v[f.B], _v[f.C]) >= 0) hits++;
        if (f.IsQuad && RayTriangle(point, dir, _v[f.A], _v[f.C], _v[f.D]) >= 0) hits++;
      }
      return hits % 2 == 1;
    }

    /// <summary>Ray parameter of the hit with a triangle (Moller-Trumbore), or -1.</summary>
    internal static double RayTriangle(Point3d origin, Vector3d dir, Point3d a, Point3d b, Point3d c)
    {
      var e1 = b - a; var e2 = c - a;
      var p = Vector3d.CrossProduct(dir, e2);
      var det = e1 * p;
      if (Math.Abs(det) < 1e-20) return -1;
      var inv = 1 / det;
      var s = origin - a;
      var u = (s * p) * inv;
      if (u < 0 || u > 1) return -1;
      var q = Vector3d.CrossProduct(s, e1);
      var v = (dir * q) * inv;
      if (v < 0 || u + v > 1) return -1;
      var t = (e2 * q) * inv;
      return t >= 0 ? t : -1;
    }
    #endregion

    #region pieces and edges
    public Mesh[] SplitDisjointPieces()
    {
      var groups = DisjointGroups(true);
      if (groups.Count <= 1) return new[] { DuplicateMesh() };
      return groups.Select(g => CreateFromFilteredFaceList(g)).ToArray();
    }

    public int DisjointMeshCount => DisjointGroups(true).Count;

    public Mesh[] ExplodeAtUnweldedEdges()
    {
      var groups = DisjointGroups(false);
      return groups.Select(g => CreateFromFilteredFaceList(g)).ToArray();
    }

    /// <summary>Face groups joined through shared edges (topological) or shared mesh vertices (unwelded edges split).</summary>
    List<List<int>> DisjointGroups(bool topological)
    {
      var parent = Enumerable.Range(0, _f.Count).ToArray();
      int Find(int x) { while (parent[x] != x) x = parent[x] = parent[parent[x]]; return x; }
      if (topological)
      {
        foreach (var l in Topo.EdgeFaces) for (int k = 1; k < l.Count; k++) parent[Find(l[k])] = Find(l[0]);
      }
      else
      {
        var byEdge = new Dictionary<(int, int), int>();
        for (int fi = 0; fi < _f.Count; fi++)
        {
          var f = _f[fi];
          var c = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
          for (int k = 0; k < c.Length; k++)
          {
            int a = c[k], b = c[(k + 1) % c.Length];
            var key = a < b ? (a, b) : (b, a);
            if (byEdge.TryGetValue(key, out var other)) parent[Find(fi)] = Find(other); else byEdge[key] = fi;
          }
        }
      }
      return Enumerable.Range(0, _f.Count).GroupBy(Find).Select(g => g.ToList()).ToList();
    }

    Mesh CreateFromFilteredFaceList(IEnumerable<int> faceIndices)
    {
      var m = new Mesh { _doublePrecision = _doublePrecision };
      var map = new Dictionary<int, int>();
      int Map(int vi)
      {
        if (map.TryGetValue(vi, out var ni)) return ni;
        ni = m._v.Count;
        map[vi] = ni;
        m._v.Add(_v[vi]);
        if (_n.Count == _v.Count) m._n.Add(_n[vi]);
        if (_c.Count == _v.Count) m._c.Add(_c[vi]);
        if (_tc.Count == _v.Count) m._tc.Add(_tc[vi]);
        return ni;
      }
      foreach (var fi in faceIndices)
      {
        var f = _f[fi];
        m._f.Add(f.IsQuad ? new MeshFace(Map(f.A), Map(f.B), Map(f.C), Map(f.D)) : new MeshFace(Map(f.A), Map(f.B), Map(f.C)));
        if (_fn.Count == _f.Count) m._fn.Add(_fn[fi]);
      }
      return m;
    }

    public static Mesh CreateFromFilteredFaceList(Mesh original, IEnumerable<bool> inclusion)
      => original.CreateFromFilteredFaceList(inclusion.Select((keep, i) => (keep, i)).Where(x => x.keep).Select(x => x.i));

    /// <summary>Per mesh vertex: true where the vertex lies on a naked (single-face) topology edge.</summary>
    public bool[] GetNakedEdgePointStatus()
    {
      var t = Topo;
      var status = new bool[_v.Count];
      for (int e = 0; e < t.Edges.Count; e++)
      {
        if (t.EdgeFaces[e].Count != 1) continue;
        foreach (var vi in t.TopoToVertices[t.Edges[e].a]) status[vi] = true;
        foreach (var vi in t.TopoToVertices[t.Edges[e].b]) status[vi] = true;
      }
      return status;
    }

    /// <summary>Naked (single-face) topology edges chained into polylines.</summary>
    public Polyline[] GetNakedEdges()
    {
      var t = Topo;
      var naked = Enumerable.Range(0, t.Edges.Count).Where(e => t.EdgeFaces[e].Count == 1).ToList();
      if (naked.Count == 0) return null;
      var curves = naked.Select(e => (Curve)new LineCurve(t.TopoPoints[t.Edges[e].a], t.TopoPoints[t.Edges[e].b])).ToList();
      var joined = Curve.JoinCurves(curves, 0.0);
      return joined.Select(c => { c.TryGetPolyline(out var pl); return pl; }).Where(p => p != null).ToArray();
    }

    public bool Weld(double angleToleranceRadians)
    {
      // stand-in: only a full weld (angle of pi or more) joins coincident vertices
      if (angleToleranceRadians < Math.PI) return false;
      return Vertices.CombineIdentical(true, true);
    }

    public bool Unweld(double angleToleranceRadians, bool modifyNormals)
    {
      // stand-in: only a full unweld (angle of zero) gives every face its own vertices
      if (angleToleranceRadians > 0) return false;
      var m = CreateFromFilteredFaceList(Enumerable.Range(0, _f.Count));
      var nv = new List<Point3d>(); var nf = new List<MeshFace>(); var nn = new List<Vector3f>(); var nc = new List<Color>(); var nt = new List<Point2f>();
      foreach (var f in _f)
      {
        var c = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
        var idx = c.Select(i =>
        {
          nv.Add(_v[i]);
          if (_n.Count == _v.Count) nn.Add(_n[i]);
          if (_c.Count == _v.Count) nc.Add(_c[i]);
          if (_tc.Count == _v.Count) nt.Add(_tc[i]);
          return nv.Count - 1;
        }).ToArray();
        nf.Add(idx.Length == 4 ? new MeshFace(idx[0], idx[1], idx[2], idx[3]) : new MeshFace(idx[0], idx[1], idx[2]));
      }
      _v.Clear(); _v.AddRange(nv); _f.Clear(); _f.AddRange(nf); _n.Clear(); _n.AddRange(nn); _c.Clear(); _c.AddRange(nc); _tc.Clear(); _tc.AddRange(nt);
      if (modifyNormals) RebuildNormals();
      Changed();
      return true;
    }
    #endregion

    #region primitive constructors
    public static Mesh CreateFromPlane(Plane plane, Interval xInterval, Interval yInterval, int xCount, int yCount)
    {
      if (xCount < 1 || yCount < 1) return null;
      var m = new Mesh();
      var n = new Vector3f((float)plane.ZAxis.X, (float)plane.ZAxis.Y, (float)plane.ZAxis.Z);
      for (int j = 0; j <= yCount; j++)
        for (int i = 0; i <= xCount; i++)
        {
          m._v.Add(plane.PointAt(xInterval.ParameterAt((double)i / xCount), yInterval.ParameterAt((double)j / yCount)));
          m._n.Add(n);
          m._tc.Add(new Point2f((float)i / xCount, (float)j / yCount));
        }
      int stride = xCount + 1;
      for (int j = 0; j < yCount; j++)
        for (int i = 0; i < xCount; i++)
        {
          int a = j * stride + i;
          m._f.Add(new MeshFace(a, a + 1, a + 1 + stride, a + stride));
        }
      return m;
    }

    public static Mesh CreateFromBox(BoundingBox box, int xCount, int yCount, int zCount)
      => box.IsValid ? CreateFromBox(new Box(box), xCount, yCount, zCount) : null;

    public static Mesh CreateFromBox(Box box, int xCount, int yCount, int zCount)
    {
      if (!box.IsValid) return null;
      xCount = Math.Max(1, xCount); yCount = Math.Max(1, yCount); zCount = Math.Max(1, zCount);
      var pl = box.Plane;
      Point3d P(double x, double y, double z) => pl.PointAt(box.X.ParameterAt(x), box.Y.ParameterAt(y), box.Z.ParameterAt(z));
      var m = new Mesh();
      // each side: origin corner, two edge directions (so that the normal points out), counts
      void Side(Func<double, double, Point3d> at, int nu, int nv)
      {
        var part = new Mesh();
        for (int j = 0; j <= nv; j++)
          for (int i = 0; i <= nu; i++)
          {
            part._v.Add(at((double)i / nu, (double)j / nv));
            part._tc.Add(new Point2f((float)i / nu, (float)j / nv));
          }
        for (int j = 0; j < nv; j++)
          for (int i = 0; i < nu; i++)
          {
            int a = j * (nu + 1) + i;
            part._f.Add(new MeshFace(a, a + 1, a + 2 + nu, a + 1 + nu));
          }
        m.Append(part);
      }
      Side((u, v) => P(u, 0, v), xCount, zCount);          // front (-Y)
      Side((u, v) => P(1, u, v), yCount, zCount);          // right (+X)
      Side((u, v) => P(1 - u, 1, v), xCount, zCount);      // back (+Y)
      Side((u, v) => P(0, 1 - u, v), yCount, zCount);      // left (-X)
      Side((u, v) => P(u, 1 - v, 0), xCount, yCount);      // bottom (-Z)
      Side((u, v) => P(u, v, 1), xCount, yCount);          // top (+Z)
      if (box.X.Length * box.Y.Length * box.Z.Length < 0) m.Flip(false, false, true);
      m.RebuildNormals();
      return m;
    }

    public static Mesh CreateFromSphere(Sphere sphere, int xCount, int yCount)
    {
      if (!sphere.IsValid || xCount < 3 || yCount < 2) return null;
      var m = new Mesh();
      var pl = sphere.EquatorialPlane; var r = sphere.Radius;
      Point3d P(double lon, double lat) => pl.Origin + r * Math.Cos(lat) * Math.Cos(lon) * pl.XAxis + r * Math.Cos(lat) * Math.Sin(lon) * pl.YAxis + r * Math.Sin(lat) * pl.ZAxis;
      // south pole, rings, north pole; the seam column is repeated for texture coordinates
      m._v.Add(P(0, -Math.PI / 2)); m._tc.Add(new Point2f(0.5f, 0f));
      for (int j = 1; j < yCount; j++)
        for (int i = 0; i <= xCount; i++)
        {
          m._v.Add(P(2 * Math.PI * (i % xCount) / xCount, -Math.PI / 2 + Math.PI * j / yCount));   // the seam repeats column 0 exactly
          m._tc.Add(new Point2f((float)i / xCount, (float)j / yCount));
        }
      m._v.Add(P(0, Math.PI / 2)); m._tc.Add(new Point2f(0.5f, 1f));
      int north = m._v.Count - 1, stride = xCount + 1;
      for (int i = 0; i < xCount; i++) m._f.Add(new MeshFace(0, 1 + i + 1, 1 + i));
      for (int j = 0; j < yCount - 2; j++)
        for (int i = 0; i < xCount; i++)
        {
          int a = 1 + j * stride + i;
          m._f.Add(new MeshFace(a, a + 1, a + 1 + stride, a + stride));
        }
      int last = 1 + (yCount - 2) * stride;
      for (int i = 0; i < xCount; i++) m._f.Add(new MeshFace(last + i, last + i + 1, north));
      foreach (var p in m._v) { var n = p - pl.Origin; n.Unitize(); m._n.Add(new Vector3f((float)n.X, (float)n.Y, (float)n.Z)); }
      return m;
    }

    public static Mesh CreateIcoSphere(Sphere sphere, int subdivisions)
    {
      if (!sphere.IsValid || subdivisions < 0) return null;
      double g = (1 + Math.Sqrt(5)) / 2;
      var pts = new List<Vector3d>
      {
        new Vector3d(-1, g, 0), new Vector3d(1, g, 0), new Vector3d(-1, -g, 0), new Vector3d(1, -g, 0),
        new Vector3d(0, -1, g), new Vector3d(0, 1, g), new Vector3d(0, -1, -g), new Vector3d(0, 1, -g),
        new Vector3d(g, 0, -1), new Vector3d(g, 0, 1), new Vector3d(-g, 0, -1), new Vector3d(-g, 0, 1),
      };
      var tris = new List<int[]>
      {
        new[]{0,11,5}, new[]{0,5,1}, new[]{0,1,7}, new[]{0,7,10}, new[]{0,10,11}, new[]{1,5,9}, new[]{5,11,4}, new[]{11,10,2}, new[]{10,7,6}, new[]{7,1,8},
        new[]{3,9,4}, new[]{3,4,2}, new[]{3,2,6}, new[]{3,6,8}, new[]{3,8,9}, new[]{4,9,5}, new[]{2,4,11}, new[]{6,2,10}, new[]{8,6,7}, new[]{9,8,1},
      };
      for (int s = 0; s < subdivisions; s++)
      {
        var mids = new Dictionary<(int, int), int>();
        int Mid(int a, int b)
        {
          var key = a < b ? (a, b) : (b, a);
          if (mids.TryGetValue(key, out var i)) return i;
          pts.Add((pts[a] + pts[b]) / 2);
          return mids[key] = pts.Count - 1;
        }
        var next = new List<int[]>();
        foreach (var t in tris)
        {
          int ab = Mid(t[0], t[1]), bc = Mid(t[1], t[2]), ca = Mid(t[2], t[0]);
          next.Add(new[] { t[0], ab, ca }); next.Add(new[] { t[1], bc, ab }); next.Add(new[] { t[2], ca, bc }); next.Add(new[] { ab, bc, ca });
        }
        tris = next;
      }
      var m = new Mesh();
      var pl = sphere.EquatorialPlane;
      foreach (var v in pts)
      {
        var n = v; n.Unitize();
        m._v.Add(pl.Origin + sphere.Radius * (n.X * pl.XAxis + n.Y * pl.YAxis + n.Z * pl.ZAxis));
        var wn = n.X * pl.XAxis + n.Y * pl.YAxis + n.Z * pl.ZAxis;
        m._n.Add(new Vector3f((float)wn.X, (float)wn.Y, (float)wn.Z));
      }
      foreach (var t in tris) m._f.Add(new MeshFace(t[0], t[1], t[2]));
      return m;
    }

    public static Mesh CreateQuadSphere(Sphere sphere, int subdivisions)
    {
      if (!sphere.IsValid || subdivisions < 0) return null;
      var r = sphere.Radius;
      var pl = sphere.EquatorialPlane;
      var n = 1 << subdivisions;
      var box = new Box(new Plane(pl.Origin, pl.XAxis, pl.YAxis), new Interval(-r, r), new Interval(-r, r), new Interval(-r, r));
      var m = CreateFromBox(box, n, n, n);
      m.Vertices.CombineIdentical(true, true);
      for (int i = 0; i < m._v.Count; i++)
      {
        var d = m._v[i] - pl.Origin; d.Unitize();
        m._v[i] = pl.Origin + r * d;
      }
      m._tc.Clear();
      m.RebuildNormals();
      return m;
    }

    public static Mesh CreateFromTorus(Torus torus, int verticalCount, int aroundCount)
    {
      if (verticalCount < 3 || aroundCount < 3) return null;
      var pl = torus.Plane; double R = torus.MajorRadius, rr = torus.MinorRadius;
      var m = new Mesh();
      for (int i = 0; i <= aroundCount; i++)
        for (int j = 0; j <= verticalCount; j++)
        {
          double u = 2 * Math.PI * i / aroundCount, v = 2 * Math.PI * j / verticalCount;
          var dir = Math.Cos(u) * pl.XAxis + Math.Sin(u) * pl.YAxis;
          m._v.Add(pl.Origin + (R + rr * Math.Cos(v)) * dir + rr * Math.Sin(v) * pl.ZAxis);
          m._tc.Add(new Point2f((float)i / aroundCount, (float)j / verticalCount));
        }
      int stride = verticalCount + 1;
      for (int i = 0; i < aroundCount; i++)
        for (int j = 0; j < verticalCount; j++)
        {
          int a = i * stride + j;
          m._f.Add(new MeshFace(a, a + stride, a + stride + 1, a + 1));
        }
      m.RebuildNormals();
      return m;
    }

    /// <summary>Triangulates a closed planar polyline by ear clipping in its plane.</summary>
    public static Mesh CreateFromClosedPolyline(Polyline polyline)
    {
      if (polyline == null || polyline.Count < 4 || polyline[0].DistanceTo(polyline[polyline.Count - 1]) > 1e-9) return null;
      var pts = Enumerable.Range(0, polyline.Count - 1).Select(i => polyline[i]).ToList();
      if (!Curve.FitPlane(pts, double.MaxValue, out var plane)) return null;
      var uv = pts.Select(p => { plane.ClosestParameter(p, out var u, out var v); return (u, v); }).ToList();
      double area = 0;
      for (int i = 0; i < uv.Count; i++) { var a = uv[i]; var b = uv[(i + 1) % uv.Count]; area += a.u * b.v - b.u * a.v; }
      var idx = Enumerable.Range(0, pts.Count).ToList();
      if (area < 0) idx.Reverse();
      var m = new Mesh();
      m._v.AddRange(pts);
      double Cross((double u, double v) o, (double u, double v) a, (double u, double v) b) => (a.u - o.u) * (b.v - o.v) - (a.v - o.v) * (b.u - o.u);
      int guard = 0;
      while (idx.Count > 3 && guard++ < 10000)
      {
        bool clipped = false;
        for (int k = 0; k < idx.Count && !clipped; k++)
        {
          int ia = idx[(k + idx.Count - 1) % idx.Count], ib = idx[k], ic = idx[(k + 1) % idx.Count];
          if (Cross(uv[ia], uv[ib], uv[ic]) <= 0) continue;
          bool inside = idx.Where(x => x != ia && x != ib && x != ic).Any(x =>
            Cross(uv[ia], uv[ib], uv[x]) >= 0 && Cross(uv[ib], uv[ic], uv[x]) >= 0 && Cross(uv[ic], uv[ia], uv[x]) >= 0);
          if (inside) continue;
          m._f.Add(area < 0 ? new MeshFace(ia, ic, ib) : new MeshFace(ia, ib, ic));
          idx.RemoveAt(k);
          clipped = true;
        }
        if (!clipped) return null;
      }
      if (idx.Count == 3) m._f.Add(area < 0 ? new MeshFace(idx[0], idx[2], idx[1]) : new MeshFace(idx[0], idx[1], idx[2]));
      m.RebuildNormals();
      return m;
    }

    public static Mesh CreateFromSubDControlNet(SubD subd) => subd?.ControlNet?.DuplicateMesh();
    #endregion

    #region kernel stand-ins (null, false, zero or an empty array)
    public static Mesh CreateFromSubD(SubD subd) => null;
    public static Mesh CreateFromSubD(SubD subd, int displayDensity) => null;
    /// <summary>
    /// Both overloads give an empty array for every brep. The host meshes the brep's faces and
    /// returns the resulting meshes.
    /// </summary>
    public static Mesh[] CreateFromBrep(Brep brep) => new Mesh[0];
    public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters) => new Mesh[0];
    public static Mesh CreateFromSurface(Surface surface, MeshingParameters meshingParameters) => null;
    public static Mesh CreateFromExtrusion(Extrusion extrusion, MeshingParameters meshingParameters) => null;
    public static Mesh CreateFromSurfaceControlNet(NurbsSurface surface) => null;
    public static Mesh CreateConvexHull3D(IEnumerable<Point3d> points, out int[][] hullFacets, double tolerance, double angleTolerance) => ConvexHull3D.Create(points, out hullFacets, tolerance, angleTolerance);
    public static Mesh CreateFromIsosurface(Func<Point3d, double> function, BoundingBox box, int resolution, int maximumSteps) => null;
    public static Mesh CreateFromIsosurface(Func<Point3d, double> function, Box box, int resolution, int maximumSteps) => null;
    public static Mesh CreateFromLines(Curve[] lines, int maxFaceValence, double tolerance) => null;
    public static Mesh CreatePatch(Polyline outerBoundary, double angleToleranceRadians, Surface pullbackSurface, IEnumerable<Curve> innerBoundaryCurves, IEnumerable<Curve> innerBothSideCurves, IEnumerable<Point3d> innerPoints, bool trimback, int divisions) => null;
    public static Mesh CreateFromTessellation(IEnumerable<Point3d> points, IEnumerable<IEnumerable<Point3d>> edges, Plane plane, bool allowNewVertices) => null;
    public static Mesh CreateFromPlanarBoundary(Curve boundary, MeshingParameters parameters, double tolerance) => null;
    public static Mesh CreateFromCurvePipe(Curve curve, double radius, int segments, int accuracy, MeshPipeCapStyle capType, bool faceted) => null;
    public static Mesh CreateFromCurvePipe(Curve curve, double radius, int segments, int accuracy, MeshPipeCapStyle capType, bool faceted, IEnumerable<Interval> intervals) => null;
    public static Mesh[] CreateBooleanUnion(IEnumerable<Mesh> meshes, MeshBooleanOptions options, ref Commands.Result commandResult, ref int[][] indexMap) { commandResult = Commands.Result.Failure; indexMap = null; return null; }
    public static Mesh[] CreateBooleanDifference(IEnumerable<Mesh> firstSet, IEnumerable<Mesh> secondSet, MeshBooleanOptions options, out Commands.Result commandResult) { commandResult = Commands.Result.Failure; return null; }
    public static Mesh[] CreateBooleanDifference(IEnumerable<Mesh> firstSet, IEnumerable<Mesh> secondSet, MeshBooleanOptions options, out Commands.Result commandResult, out int[][] indexMap) { commandResult = Commands.Result.Failure; indexMap = null; return null; }
    public static Mesh[] CreateBooleanIntersection(IEnumerable<Mesh> firstSet, IEnumerable<Mesh> secondSet, MeshBooleanOptions options, out Commands.Result commandResult) { commandResult = Commands.Result.Failure; return null; }
    public static Mesh[] CreateBooleanIntersection(IEnumerable<Mesh> firstSet, IEnumerable<Mesh> secondSet, MeshBooleanOptions options, out Commands.Result commandResult, out int[][] indexMap) { commandResult = Commands.Result.Failure; indexMap = null; return null; }
    public static Mesh[] CreateBooleanSplit(IEnumerable<Mesh> meshesToSplit, IEnumerable<Mesh> meshSplitters, MeshBooleanOptions options, out Commands.Result commandResult) { commandResult = Commands.Result.Failure; return null; }
    public bool GetSelfIntersections(double tolerance, out Polyline[] perforations, bool overlapsPolylines, out Polyline[] overlapsPolylinesResult,
      bool overlapsMesh, out Mesh overlapsMeshResult, FileIO.TextLog textLog, System.Threading.CancellationToken cancel, IProgress<double> progress)
    { perforations = null; overlapsPolylinesResult = null; overlapsMeshResult = null; return false; }
    public static Mesh QuadRemeshBrep(Brep brep, QuadRemeshParameters parameters) => null;
    public static Mesh QuadRemeshBrep(Brep brep, QuadRemeshParameters parameters, IEnumerable<Curve> guideCurves) => null;
    public Mesh QuadRemesh(QuadRemeshParameters parameters) => null;
    public Mesh QuadRemesh(QuadRemeshParameters parameters, IEnumerable<Curve> guideCurves) => null;
    public Mesh QuadRemesh(IEnumerable<int> faceBlocks, QuadRemeshParameters parameters, IEnumerable<Curve> guideCurves, System.IProgress<int> progress, System.Threading.CancellationToken cancelToken) => null;
    public static Mesh QuadRemeshBrep(Brep brep, QuadRemeshParameters parameters, IEnumerable<Curve> guideCurves, System.IProgress<int> progress, System.Threading.CancellationToken cancelToken) => null;
    public static Mesh ShrinkWrap(IEnumerable<GeometryBase> geometryBases, ShrinkWrapParameters parameters, MeshingParameters meshingParameters, System.Threading.CancellationToken token) => null;
    public bool Reduce(int desiredPolygonCount, bool allowDistortion, int accuracy, bool normalizeSize, System.Threading.CancellationToken cancelToken, IProgress<double> progress, out string problemDescription, bool threaded)
    { problemDescription = null; return false; }
    /// <summary>
    /// Always false, with the mesh unchanged. The host fills the holes with new faces and reports
    /// whether it succeeded.
    /// </summary>
    public bool FillHoles() => false;
    public bool HealNakedEdges(double distance) => false;
    public bool MatchEdges(double distance, bool rachet) => false;
    /// <summary>Flips faces so that the two faces of every edge run along it in opposite directions (in each piece the
    /// first face keeps its orientation); returns how many faces were flipped.</summary>
    public int UnifyNormals()
    {
      var t = Topo;
      var reached = new bool[_f.Count];
      int flipped = 0;
      for (int start = 0; start < _f.Count; start++)
      {
        if (reached[start]) continue;
        reached[start] = true;
        var queue = new Queue<int>();
        queue.Enqueue(start);
        while (queue.Count > 0)
        {
          int fi = queue.Dequeue();
          foreach (int e in t.FaceEdges[fi])
          {
            if (t.EdgeFaces[e].Count != 2) continue;
            int other = t.EdgeFaces[e][0] == fi ? t.EdgeFaces[e][1] : t.EdgeFaces[e][0];
            if (reached[other]) continue;
            reached[other] = true;
            queue.Enqueue(other);
            if (EdgeDirection(fi, e) != EdgeDirection(other, e)) continue;
            var f = _f[other];
            _f[other] = f.IsQuad ? new MeshFace(f.A, f.D, f.C, f.B) : new MeshFace(f.A, f.C, f.B);
            if (_fn.Count == _f.Count) _fn[other] = new Vector3f(-_fn[other].X, -_fn[other].Y, -_fn[other].Z);
            flipped++;
          }
        }
      }
      if (flipped > 0) Changed();
      return flipped;
    }
    public bool UnweldEdge(IEnumerable<int> edgeIndices, bool modifyNormals) => false;
    public int CollapseFacesByArea(double lessThanArea, double greaterThanArea) => 0;
    public int CollapseFacesByEdgeLength(bool bGreaterThan, double edgeLength) => 0;
    public int CollapseFacesByByAspectRatio(double aspectRatio) => 0;
    public Polyline[] GetOutlines(Plane plane) => null;
    public bool ComputeCurvatureApproximation(int type, out double[] curvatures) { curvatures = null; return false; }
    public static MeshThicknessMeasurement[] ComputeThickness(IEnumerable<Mesh> meshes, double maximumThickness, System.Threading.CancellationToken cancelToken) => null;
    public static MeshThicknessMeasurement[] ComputeThickness(IEnumerable<Mesh> meshes, double maximumThickness, double sharpAngle, System.Threading.CancellationToken cancelToken) => null;
    #endregion
  }
}
