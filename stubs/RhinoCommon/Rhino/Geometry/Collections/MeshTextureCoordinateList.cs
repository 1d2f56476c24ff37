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

    /// <summary>Scales and moves the coordinates so that each direction spans 0 to 1.</summary>
    public bool NormalizeTextureCoordinates()
    {
      if (T.Count == 0)
        return false;
      float s0 = float.MaxValue, s1 = float.MinValue, t0 = float.MaxValue, t1 = float.MinValue;
      foreach (var p in T)
      {
        s0 = System.Math.Min(s0, p.X); s1 = System.Math.Max(s1, p.X);
        t0 = System.Math.Min(t0, p.Y); t1 = System.Math.Max(t1, p.Y);
      }
      for (int i = 0; i < T.Count; i++)
        T[i] = new Point2f(s1 > s0 ? (T[i].X - s0) / (s1 - s0) : 0, t1 > t0 ? (T[i].Y - t0) / (t1 - t0) : 0);
      return true;
    }

    public IEnumerator<Point2f> GetEnumerator() => T.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
