// Stand-in for the host SDK: Rhino.Geometry.Collections.MeshVertexNormalList, the vertex normals of a
// Mesh; ComputeNormals averages the area-weighted normals of the faces around each vertex.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public class MeshVertexNormalList : IEnumerable<Vector3f>
  {
    readonly Mesh _mesh;
    internal MeshVertexNormalList(Mesh mesh) { _mesh = mesh; }

    List<Vector3f> N => _mesh._n;

    public int Count
    {
      get => N.Count;
      set { while (N.Count > value) N.RemoveAt(N.Count - 1); while (N.Count < value) N.Add(new Vector3f(0, 0, 0)); }
    }

    public Vector3f this[int index]
    {
      get => N[index];
      set => N[index] = value;
    }

    static Vector3f F(Vector3d v) => new Vector3f((float)v.X, (float)v.Y, (float)v.Z);

    public int Add(float x, float y, float z) { N.Add(new Vector3f(x, y, z)); return N.Count - 1; }
    public int Add(double x, double y, double z) { N.Add(new Vector3f((float)x, (float)y, (float)z)); return N.Count - 1; }
    public int Add(Vector3f normal) { N.Add(normal); return N.Count - 1; }
    public int Add(Vector3d normal) { N.Add(F(normal)); return N.Count - 1; }
    public bool AddRange(Vector3f[] normals) { N.AddRange(normals); return true; }
    public bool SetNormal(int index, Vector3f normal) { N[index] = normal; return true; }
    public bool SetNormal(int index, Vector3d normal) { N[index] = F(normal); return true; }
    public bool SetNormal(int index, double x, double y, double z) { N[index] = new Vector3f((float)x, (float)y, (float)z); return true; }
    public bool SetNormals(Vector3f[] normals) { N.Clear(); N.AddRange(normals); return true; }
    public void Clear() => N.Clear();
    public bool Flip()
    {
      for (int i = 0; i < N.Count; i++) N[i] = new Vector3f(-N[i].X, -N[i].Y, -N[i].Z);
      return true;
    }

    public bool ComputeNormals()
    {
      var m = _mesh;
      var sum = new Vector3d[m._v.Count];
      foreach (var f in m._f)
      {
        Vector3d n;
        if (f.IsQuad) n = Vector3d.CrossProduct(m._v[f.C] - m._v[f.A], m._v[f.D] - m._v[f.B]) / 2;
        else n = Vector3d.CrossProduct(m._v[f.B] - m._v[f.A], m._v[f.C] - m._v[f.A]) / 2;
        sum[f.A] += n; sum[f.B] += n; sum[f.C] += n;
        if (f.IsQuad) sum[f.D] += n;
      }
      N.Clear();
      foreach (var s in sum) { var n = s; n.Unitize(); N.Add(F(n)); }
      return true;
    }

    public IEnumerator<Vector3f> GetEnumerator() => N.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
