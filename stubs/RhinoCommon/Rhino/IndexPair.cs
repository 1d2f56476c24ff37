// Stand-in for the host SDK: Rhino.IndexPair (two indices, e.g. the ends of an edge).
using System;

namespace Rhino
{
  [Serializable]
  public struct IndexPair : IEquatable<IndexPair>
  {
    public IndexPair(int i, int j)
    {
      I = i;
      J = j;
    }

    public int I { get; set; }
    public int J { get; set; }

    public int this[int index] => index == 0 ? I : index == 1 ? J : throw new IndexOutOfRangeException();

    public static bool operator ==(IndexPair a, IndexPair b) => a.I == b.I && a.J == b.J;
    public static bool operator !=(IndexPair a, IndexPair b) => !(a == b);
    public bool Equals(IndexPair other) => this == other;
    public override bool Equals(object obj) => obj is IndexPair p && this == p;
    public override int GetHashCode() => (I * 397) ^ J;
  }
}
