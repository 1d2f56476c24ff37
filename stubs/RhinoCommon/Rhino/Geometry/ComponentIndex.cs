// Stand-in for the host SDK: Rhino.Geometry.ComponentIndex (names a sub-object: a brep face, a mesh vertex...).
using System;

namespace Rhino.Geometry
{
  [Serializable]
  public struct ComponentIndex : IEquatable<ComponentIndex>
  {
    readonly ComponentIndexType m_type;
    readonly int m_index;

    public ComponentIndex(ComponentIndexType type, int index)
    {
      m_type = type;
      m_index = index;
    }

    public static ComponentIndex Unset => new ComponentIndex(ComponentIndexType.InvalidType, -1);

    public ComponentIndexType ComponentIndexType => m_type;
    public int Index => m_index;
    public bool IsUnset() => m_type == ComponentIndexType.InvalidType && m_index == -1;

    public static bool operator ==(ComponentIndex a, ComponentIndex b) => a.m_type == b.m_type && a.m_index == b.m_index;
    public static bool operator !=(ComponentIndex a, ComponentIndex b) => !(a == b);
    public bool Equals(ComponentIndex other) => this == other;
    public override bool Equals(object obj) => obj is ComponentIndex c && this == c;
    public override int GetHashCode() => ((int)m_type * 397) ^ m_index;
    public override string ToString() => $"{m_type}:{m_index}";
  }
}
