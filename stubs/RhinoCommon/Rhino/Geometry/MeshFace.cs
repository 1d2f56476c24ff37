// Stand-in for the host SDK: Rhino.Geometry.MeshFace (three or four vertex indices; a triangle repeats C as D).
using System;

namespace Rhino.Geometry
{
  [Serializable]
  public struct MeshFace : IEquatable<MeshFace>, IComparable<MeshFace>, IComparable
  {
    int m_a, m_b, m_c, m_d;

    public MeshFace(int a, int b, int c) : this(a, b, c, c) { }
    public MeshFace(int a, int b, int c, int d) { m_a = a; m_b = b; m_c = c; m_d = d; }

    public static MeshFace Unset => new MeshFace(-1, -1, -1, -1);

    public int A { get => m_a; set => m_a = value; }
    public int B { get => m_b; set => m_b = value; }
    public int C { get => m_c; set => m_c = value; }
    public int D { get => m_d; set => m_d = value; }

    public int this[int index]
    {
      get { switch (index) { case 0: return m_a; case 1: return m_b; case 2: return m_c; case 3: return m_d; } throw new IndexOutOfRangeException(); }
      set { switch (index) { case 0: m_a = value; break; case 1: m_b = value; break; case 2: m_c = value; break; case 3: m_d = value; break; default: throw new IndexOutOfRangeException(); } }
    }

    public bool IsTriangle => m_c == m_d;
    public bool IsQuad => m_c != m_d;

    public bool IsValid() => m_a >= 0 && m_b >= 0 && m_c >= 0 && m_d >= 0 && m_a != m_b && m_b != m_c && m_c != m_a && (IsTriangle || (m_d != m_a && m_d != m_b));
    public bool IsValid(int vertexCount) => IsValid() && m_a < vertexCount && m_b < vertexCount && m_c < vertexCount && m_d < vertexCount;

    /// <summary>The same face with the opposite winding.</summary>
    public MeshFace Flip() => IsTriangle ? new MeshFace(m_a, m_c, m_b) : new MeshFace(m_a, m_d, m_c, m_b);

    public static bool operator ==(MeshFace x, MeshFace y) => x.m_a == y.m_a && x.m_b == y.m_b && x.m_c == y.m_c && x.m_d == y.m_d;
    public static bool operator !=(MeshFace x, MeshFace y) => !(x == y);

    public int CompareTo(MeshFace other)
    {
      int c = m_a.CompareTo(other.m_a); if (c != 0) return c;
      c = m_b.CompareTo(other.m_b); if (c != 0) return c;
      c = m_c.CompareTo(other.m_c); if (c != 0) return c;
      return m_d.CompareTo(other.m_d);
    }
    int IComparable.CompareTo(object obj) => obj is MeshFace f ? CompareTo(f) : throw new ArgumentException("Input must be of type MeshFace", nameof(obj));

    public bool Equals(MeshFace other) => this == other;
    public override bool Equals(object obj) => obj is MeshFace f && this == f;
    public override int GetHashCode() => m_a ^ (m_b << 8) ^ (m_c << 16) ^ (m_d << 24);
    public override string ToString() => IsTriangle ? $"T({m_a}, {m_b}, {m_c})" : $"Q({m_a}, {m_b}, {m_c}, {m_d})";
  }
}
