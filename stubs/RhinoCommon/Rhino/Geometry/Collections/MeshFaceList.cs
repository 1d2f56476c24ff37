// Stand-in for the host SDK: Rhino.Geometry.Collections.MeshFaceList, the faces of a Mesh, read and
// written in place. Turning triangles into quads is a plain stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public class MeshFaceList : IEnumerable<MeshFace>
  {
    readonly Mesh _mesh;
    internal MeshFaceList(Mesh mesh) { _mesh = mesh; }

    List<MeshFace> F => _mesh._f;

    public int Count
    {
      get => F.Count;
      set
      {
        while (F.Count > value) F.RemoveAt(F.Count - 1);
        while (F.Count < value) F.Add(new MeshFace(0, 0, 0));
        _mesh.Changed();
      }
    }

    public int QuadCount => F.Count(f => f.IsQuad);
    public int TriangleCount => F.Count(f => f.IsTriangle);

    public MeshFace this[int index]
    {
      get => F[index];
      set { F[index] = value; _mesh.Changed(); }
    }

    public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(new MeshFace(vertex1, vertex2, vertex3));
    public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) => AddFace(new MeshFace(vertex1, vertex2, vertex3, vertex4));
    public int AddFace(MeshFace face)
    {
      F.Add(face);
      _mesh._fn.Clear();
      _mesh.Changed();
      return F.Count - 1;
    }

    public int[] AddFaces(IEnumerable<MeshFace> faces) => faces.Select(AddFace).ToArray();

    public bool SetFace(int index, MeshFace face)
    {
      if (index < 0) return false;
      if (index >= F.Count) { AddFace(face); return true; } // past the end: appended
      F[index] = face;
      _mesh.Changed();
      return true;
    }
    public bool SetFace(int index, int vertex1, int vertex2, int vertex3) => SetFace(index, new MeshFace(vertex1, vertex2, vertex3));
    public bool SetFace(int index, int vertex1, int vertex2, int vertex3, int vertex4) => SetFace(index, new MeshFace(vertex1, vertex2, vertex3, vertex4));

    public void Clear()
    {
      F.Clear();
      _mesh._fn.Clear();
      _mesh.Changed();
    }

    public void RemoveAt(int index) => DeleteFaces(new[] { index }, false);

    public int DeleteFaces(IEnumerable<int> faceIndexes) => DeleteFaces(faceIndexes, true);

    public int DeleteFaces(IEnumerable<int> faceIndexes, bool compact)
    {
      var gone = new HashSet<int>(faceIndexes.Where(i => i >= 0 && i < F.Count));
      var keep = Enumerable.Range(0, F.Count).Where(i => !gone.Contains(i)).ToList();
      var fn = _mesh._fn.Count == F.Count ? keep.Select(i => _mesh._fn[i]).ToList() : null;
      var faces = keep.Select(i => F[i]).ToList();
      F.Clear(); F.AddRange(faces);
      _mesh._fn.Clear();
      if (fn != null) _mesh._fn.AddRange(fn);
      _mesh.Changed();
      if (compact) _mesh.Vertices.CullUnused();
      return gone.Count;
    }

    public bool GetFaceVertices(int faceIndex, out Point3f a, out Point3f b, out Point3f c, out Point3f d)
    {
      var f = F[faceIndex];
      var v = _mesh.Vertices;
      a = v[f.A]; b = v[f.B]; c = v[f.C]; d = v[f.D];
      return true;
    }

    public Point3d GetFaceCenter(int faceIndex)
    {
      var f = F[faceIndex];
      var v = _mesh._v;
      if (f.IsQuad) return new Point3d((v[f.A].X + v[f.B].X + v[f.C].X + v[f.D].X) / 4, (v[f.A].Y + v[f.B].Y + v[f.C].Y + v[f.D].Y) / 4, (v[f.A].Z + v[f.B].Z + v[f.C].Z + v[f.D].Z) / 4);
      return new Point3d((v[f.A].X + v[f.B].X + v[f.C].X) / 3, (v[f.A].Y + v[f.B].Y + v[f.C].Y) / 3, (v[f.A].Z + v[f.B].Z + v[f.C].Z) / 3);
    }

    /// <summary>Longest edge over shortest altitude-like size: longest edge / shortest edge for quads, as for triangles.</summary>
    public double GetFaceAspectRatio(int index)
    {
      var f = F[index];
      var v = _mesh._v;
      var c = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
      var lengths = Enumerable.Range(0, c.Length).Select(k => v[c[k]].DistanceTo(v[c[(k + 1) % c.Length]])).ToArray();
      var min = lengths.Min();
      return min <= 0 ? double.PositiveInfinity : lengths.Max() / min;
    }

    public int[] GetTopologicalVertices(int faceIndex)
    {
      var f = F[faceIndex];
      var t = _mesh.Topo;
      return new[] { t.VertexToTopo[f.A], t.VertexToTopo[f.B], t.VertexToTopo[f.C], t.VertexToTopo[f.D] };
    }

    public bool HasNakedEdges(int faceIndex)
    {
      var t = _mesh.Topo;
      return t.FaceEdges[faceIndex].Any(e => t.EdgeFaces[e].Count == 1);
    }

    public bool ConvertQuadsToTriangles()
    {
      bool any = false;
      var fn = _mesh._fn.Count == F.Count ? new List<Vector3f>() : null;
      var faces = new List<MeshFace>();
      for (int i = 0; i < F.Count; i++)
      {
        var f = F[i];
        if (f.IsQuad)
        {
          any = true;
          var v = _mesh._v;
          // split along the shorter diagonal
          if (v[f.A].DistanceTo(v[f.C]) <= v[f.B].DistanceTo(v[f.D])) { faces.Add(new MeshFace(f.A, f.B, f.C)); faces.Add(new MeshFace(f.A, f.C, f.D)); }
          else { faces.Add(new MeshFace(f.A, f.B, f.D)); faces.Add(new MeshFace(f.B, f.C, f.D)); }
          fn?.Add(_mesh._fn[i]);
          fn?.Add(_mesh._fn[i]);
        }
        else { faces.Add(f); fn?.Add(_mesh._fn[i]); }
      }
      if (!any) return false;
      F.Clear(); F.AddRange(faces);
      _mesh._fn.Clear();
      if (fn != null) _mesh._fn.AddRange(fn);
      _mesh.Changed();
      return true;
    }

    public bool ConvertNonPlanarQuadsToTriangles(double planarTolerance, double angleToleranceRadians, int splitMethod)
    {
      var keep = new List<MeshFace>();
      bool any = false;
      foreach (var f in F)
      {
        if (f.IsQuad)
        {
          var v = _mesh._v;
          var n = Vector3d.CrossProduct(v[f.B] - v[f.A], v[f.C] - v[f.A]); n.Unitize();
          // The angle tolerance and split method are ignored here: only D's distance from the
          // plane of A, B and C is tested, and every split is along A–C, whereas RhinoCommon picks
          // the diagonal by splitMethod.
          if (Math.Abs((v[f.D] - v[f.A]) * n) > planarTolerance) { keep.Add(new MeshFace(f.A, f.B, f.C)); keep.Add(new MeshFace(f.A, f.C, f.D)); any = true; continue; }
        }
        keep.Add(f);
      }
      if (!any) return true;
      F.Clear(); F.AddRange(keep);
      _mesh._fn.Clear();
      _mesh.Changed();
      return true;
    }

    public bool ConvertTrianglesToQuads(double angleToleranceRadians, double minimumDiagonalLengthRatio) => false;

    /// <summary>Removes faces that repeat a vertex or have no area; returns how many went.</summary>
    public int CullDegenerateFaces()
    {
      var v = _mesh._v;
      var bad = Enumerable.Range(0, F.Count).Where(i =>
      {
        var f = F[i];
        if (f.A == f.B || f.B == f.C || f.A == f.C) return true;
        if (f.IsQuad && (f.C == f.D || f.A == f.D || f.B == f.D)) return true;
        return Vector3d.CrossProduct(v[f.B] - v[f.A], v[f.C] - v[f.A]).Length <= 1e-24 && (!f.IsQuad || Vector3d.CrossProduct(v[f.C] - v[f.A], v[f.D] - v[f.A]).Length <= 1e-24);
      }).ToList();
      if (bad.Count > 0) DeleteFaces(bad, false);
      return bad.Count;
    }

    public int RemoveZeroAreaFaces(ref int fixedFaceCount)
    {
      // Nothing is repaired here, so the count stays 0 and degenerate faces are only deleted;
      // RhinoCommon may repair faces and count them.
      fixedFaceCount = 0;
      return CullDegenerateFaces();
    }

    public int[] ToIntArray(bool asTriangles)
    {
      var list = new List<int>();
      foreach (var f in F)
      {
        if (asTriangles)
        {
          list.AddRange(new[] { f.A, f.B, f.C });
          if (f.IsQuad) list.AddRange(new[] { f.A, f.C, f.D });
        }
        else list.AddRange(new[] { f.A, f.B, f.C, f.D });
      }
      return list.ToArray();
    }

    public IEnumerator<MeshFace> GetEnumerator() => F.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
