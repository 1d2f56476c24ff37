// Stand-in for the host SDK: Rhino.Geometry.Collections.MeshFaceNormalList, the face normals of a Mesh.
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Geometry.Collections
{
  public class MeshFaceNormalList : IEnumerable<Vector3f>
  {
    readonly Mesh _mesh;
    internal MeshFaceNormalList(Mesh mesh) { _mesh = mesh; }

    List<Vector3f> N => _mesh._fn;

    public int Count => N.Count;

    public Vector3f this[int index]
    {
      get => N[index];
      set => N[index] = value;
    }

    public bool ComputeFaceNormals()
    {
      N.Clear();
      foreach (var f in _mesh._f)
      {
        var n = _mesh.FaceNormal(f);
        N.Add(new Vector3f((float)n.X, (float)n.Y, (float)n.Z));
      }
      return true;
    }

    public int AddFaceNormal(Vector3d normal) { N.Add(new Vector3f((float)normal.X, (float)normal.Y, (float)normal.Z)); return N.Count - 1; }
    public void Clear() => N.Clear();

    public IEnumerator<Vector3f> GetEnumerator() => N.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
