// Stand-in for the host SDK: Rhino.Geometry.Collections.MeshVertexColorList, the vertex colours of a Mesh.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public class MeshVertexColorList : IEnumerable<Color>
  {
    readonly Mesh _mesh;
    internal MeshVertexColorList(Mesh mesh) { _mesh = mesh; }

    List<Color> C => _mesh._c;

    public int Count
    {
      get => C.Count;
      set { while (C.Count > value) C.RemoveAt(C.Count - 1); while (C.Count < value) C.Add(Color.Black); }
    }

    public Color this[int index]
    {
      get => C[index];
      set => C[index] = value;
    }

    /// <summary>Free slot for the caller's own data (the host keeps it with the colours).</summary>
    public object Tag { get; set; }

    public int Add(int red, int green, int blue) { C.Add(Color.FromArgb(red, green, blue)); return C.Count - 1; }
    public int Add(Color color) { C.Add(color); return C.Count - 1; }
    public bool AppendColors(Color[] colors) { C.AddRange(colors); return true; }
    public void AddRange(IEnumerable<Color> colors) => C.AddRange(colors);
    public bool SetColor(int index, int red, int green, int blue) { C[index] = Color.FromArgb(red, green, blue); return true; }
    public bool SetColor(int index, Color color) { C[index] = color; return true; }

    public bool SetColor(MeshFace face, Color color)
    {
      while (C.Count < _mesh._v.Count) C.Add(Color.Black);
      C[face.A] = color; C[face.B] = color; C[face.C] = color; C[face.D] = color;
      return true;
    }

    public bool SetColors(Color[] colors)
    {
      if (colors == null || colors.Length != _mesh._v.Count) return false;
      C.Clear(); C.AddRange(colors);
      return true;
    }

    public bool CreateMonotoneMesh(Color baseColor)
    {
      C.Clear();
      C.AddRange(Enumerable.Repeat(baseColor, _mesh._v.Count));
      return true;
    }

    public void Clear() => C.Clear();
    public int[] ToARGBArray() => C.Select(c => c.ToArgb()).ToArray();

    public IEnumerator<Color> GetEnumerator() => C.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
