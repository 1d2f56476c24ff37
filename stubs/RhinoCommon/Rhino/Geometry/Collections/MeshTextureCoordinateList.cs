// Stand-in for the host SDK: Rhino.Geometry.Collections.MeshTextureCoordinateList, the texture
// coordinates of a Mesh's vertices.
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Geometry.Collections
{
  public class MeshTextureCoordinateList : IEnumerable<Point2f>
  {
    readonly Mesh _mesh;
    internal MeshTextureCoordinateList(Mesh mesh) { _mesh = mesh; }

    List<Point2f> T => _mesh._tc;

    public int Count
    {
      get => T.Count;
      set { while (T.Count > value) T.RemoveAt(T.Count - 1); while (T.Count < value) T.Add(new Point2f(0, 0)); }
    }

    public Point2f this[int index]
    {
      get => T[index];
      set => T[index] = value;
    }

    public int Add(float s, float t) { T.Add(new Point2f(s, t)); return T.Count - 1; }
    public int Add(double s, double t) { T.Add(new Point2f((float)s, (float)t)); return T.Count - 1; }
    public int Add(Point2f tc) { T.Add(tc); return T.Count - 1; }
    public int Add(Point3d tc) { T.Add(new Point2f((float)tc.X, (float)tc.Y)); return T.Count - 1; }
    public bool AddRange(Point2f[] textureCoordinates) { T.AddRange(textureCoordinates); return true; }
    public void Clear() => T.Clear();
    public Point2f[] ToArray() => T.ToArray();

    public IEnumerator<Point2f> GetEnumerator() => T.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
