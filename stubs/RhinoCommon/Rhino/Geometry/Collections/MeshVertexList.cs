// Stand-in for the host SDK: Rhino.Geometry.Collections.MeshVertexList, the vertices of a Mesh, read and
// written in place. Align is a plain stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public class MeshVertexList : IEnumerable<Point3f>
  {
    readonly Mesh _mesh;
    internal MeshVertexList(Mesh mesh) { _mesh = mesh; }

    public int Count
    {
      get => _mesh._v.Count;
      set
      {
        while (_mesh._v.Count > value) _mesh._v.RemoveAt(_mesh._v.Count - 1);
        while (_mesh._v.Count < value) _mesh._v.Add(Point3d.Origin);
        _mesh.Changed();
      }
    }

    public bool UseDoublePrecisionVertices
    {
      get => _mesh._doublePrecision;
      set => _mesh._doublePrecision = value;
    }

    static Point3f F(Point3d p) => new Point3f((float)p.X, (float)p.Y, (float)p.Z);

    public Point3f this[int index]
    {
      get => F(_mesh._v[index]);
      set { _mesh._v[index] = new Point3d(value.X, value.Y, value.Z); _mesh.Changed(); }
    }

    public Point3d Point3dAt(int index) => _mesh._doublePrecision ? _mesh._v[index] : new Point3d(F(_mesh._v[index]).X, F(_mesh._v[index]).Y, F(_mesh._v[index]).Z);

    public int Add(double x, double y, double z) => Add(new Point3d(x, y, z));
    public int Add(float x, float y, float z) => Add(new Point3d(x, y, z));
    public int Add(Point3f vertex) => Add(new Point3d(vertex.X, vertex.Y, vertex.Z));
    public int Add(Point3d vertex)
    {
      _mesh._v.Add(vertex);
      _mesh.Changed();
      return _mesh._v.Count - 1;
    }

    public void AddVertices(IEnumerable<Point3d> vertices) { foreach (var v in vertices) Add(v); }
    public void AddVertices(IEnumerable<Point3f> vertices) { foreach (var v in vertices) Add(v); }

    public bool SetVertex(int index, double x, double y, double z) => SetVertex(index, new Point3d(x, y, z));
    public bool SetVertex(int index, float x, float y, float z) => SetVertex(index, new Point3d(x, y, z));
    public bool SetVertex(int index, Point3f vertex) => SetVertex(index, new Point3d(vertex.X, vertex.Y, vertex.Z));
    public bool SetVertex(int index, Point3d vertex)
    {
      if (index < 0) return false;
      if (index >= _mesh._v.Count) { Add(vertex); return true; } // past the end: appended
      _mesh._v[index] = vertex;
      _mesh.Changed();
      return true;
    }

    public void SetAllVertices(IEnumerable<Point3d> vertices)
    {
      _mesh._v.Clear();
      _mesh._v.AddRange(vertices);
      _mesh.Changed();
    }

    public void Clear()
    {
      _mesh._v.Clear();
      _mesh.Changed();
    }

    public Point3d[] ToPoint3dArray() => Enumerable.Range(0, Count).Select(Point3dAt).ToArray();

    public int[] GetVertexFaces(int vertexIndex)
    {
      var list = new List<int>();
      for (int i = 0; i < _mesh._f.Count; i++)
      {
        var f = _mesh._f[i];
        if (f.A == vertexIndex || f.B == vertexIndex || f.C == vertexIndex || f.D == vertexIndex) list.Add(i);
      }
      return list.ToArray();
    }

    /// <summary>Vertices that share a face edge with the vertex.</summary>
    public int[] GetConnectedVertices(int vertexIndex)
    {
      var set = new List<int>();
      foreach (var fi in GetVertexFaces(vertexIndex))
      {
        var f = _mesh._f[fi];
        var c = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
        for (int k = 0; k < c.Length; k++)
        {
          if (c[k] != vertexIndex) continue;
          var prev = c[(k + c.Length - 1) % c.Length]; var next = c[(k + 1) % c.Length];
          if (!set.Contains(prev)) set.Add(prev);
          if (!set.Contains(next)) set.Add(next);
        }
      }
      return set.ToArray();
    }

    /// <summary>Merges vertices at the same location (and with the same extra data unless ignored).</summary>
    public bool CombineIdentical(bool ignoreNormals, bool ignoreAdditional)
    {
      var m = _mesh;
      bool hasN = m._n.Count == m._v.Count, hasC = m._c.Count == m._v.Count, hasT = m._tc.Count == m._v.Count;
      var map = new int[m._v.Count];
      var keys = new Dictionary<string, int>();
      var keep = new List<int>();
      for (int i = 0; i < m._v.Count; i++)
      {
        var p = m._v[i];
        var key = $"{p.X:R},{p.Y:R},{p.Z:R}";
        if (!ignoreNormals && hasN) key += $"|{m._n[i].X:R},{m._n[i].Y:R},{m._n[i].Z:R}";
        if (!ignoreAdditional && hasC) key += $"|{m._c[i].ToArgb()}";
        if (!ignoreAdditional && hasT) key += $"|{m._tc[i].X:R},{m._tc[i].Y:R}";
        if (!keys.TryGetValue(key, out var ni)) { ni = keep.Count; keys[key] = ni; keep.Add(i); }
        map[i] = ni;
      }
      if (keep.Count == m._v.Count) return false;
      Reindex(keep, map);
      return true;
    }

    void Reindex(List<int> keep, int[] map)
    {
      var m = _mesh;
      bool hasN = m._n.Count == m._v.Count, hasC = m._c.Count == m._v.Count, hasT = m._tc.Count == m._v.Count;
      var v = keep.Select(i => m._v[i]).ToList();
      var n = hasN ? keep.Select(i => m._n[i]).ToList() : null;
      var c = hasC ? keep.Select(i => m._c[i]).ToList() : null;
      var t = hasT ? keep.Select(i => m._tc[i]).ToList() : null;
      m._v.Clear(); m._v.AddRange(v);
      if (hasN) { m._n.Clear(); m._n.AddRange(n); }
      if (hasC) { m._c.Clear(); m._c.AddRange(c); }
      if (hasT) { m._tc.Clear(); m._tc.AddRange(t); }
      for (int i = 0; i < m._f.Count; i++)
      {
        var f = m._f[i];
        m._f[i] = f.IsQuad ? new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D]) : new MeshFace(map[f.A], map[f.B], map[f.C]);
      }
      m.Changed();
    }

    /// <summary>Removes vertices nobody's face uses; returns how many went.</summary>
    public int CullUnused()
    {
      var used = new bool[_mesh._v.Count];
      foreach (var f in _mesh._f) { used[f.A] = used[f.B] = used[f.C] = used[f.D] = true; }
      var keep = Enumerable.Range(0, used.Length).Where(i => used[i]).ToList();
      if (keep.Count == used.Length) return 0;
      var map = new int[used.Length];
      for (int k = 0; k < keep.Count; k++) map[keep[k]] = k;
      Reindex(keep, map);
      return used.Length - keep.Count;
    }

    public bool Remove(int index, bool shrinkFaces) => Remove(new[] { index }, shrinkFaces);

    /// <summary>
    /// The shrinkFaces argument is ignored in this stub, so every face that uses a removed vertex
    /// is dropped; in RhinoCommon, true turns a quad that loses one vertex into a triangle.
    /// </summary>
    public bool Remove(IEnumerable<int> indices, bool shrinkFaces)
    {
      var gone = new HashSet<int>(indices);
      if (gone.Count == 0) return false;
      var m = _mesh;
      var faces = m._f.Where(f => !(gone.Contains(f.A) || gone.Contains(f.B) || gone.Contains(f.C) || gone.Contains(f.D))).ToList();
      m._f.Clear(); m._f.AddRange(faces);
      m._fn.Clear();
      var keep = Enumerable.Range(0, m._v.Count).Where(i => !gone.Contains(i)).ToList();
      var map = new int[m._v.Count];
      for (int k = 0; k < keep.Count; k++) map[keep[k]] = k;
      Reindex(keep, map);
      return true;
    }

    /// <summary>
    /// All three Align overloads do nothing and return 0 in this stub; in RhinoCommon, Align moves
    /// vertices that lie within distance of one another together and returns how many were aligned.
    /// </summary>
    public int Align(double distance) => 0;
    public int Align(double distance, IEnumerable<bool> whichVertices) => 0;
    public static int Align(IEnumerable<Mesh> meshes, double distance, IEnumerable<IEnumerable<bool>> whichVertices) => 0;

    public IEnumerator<Point3f> GetEnumerator()
    {
      for (int i = 0; i < Count; i++) yield return this[i];
    }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
