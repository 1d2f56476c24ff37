// Stand-in for the host SDK: Rhino.Geometry.SubDEdgeSharpness, the sharpness at the start and end of
// a SubD edge (0 smooth to 4 sharpest).
using System;

namespace Rhino.Geometry
{
  public struct SubDEdgeSharpness : IEquatable<SubDEdgeSharpness>
  {
    public const double MaximumValue = 4.0;

    readonly double m_start, m_end;

    public SubDEdgeSharpness(double startSharpness, double endSharpness)
    {
      m_start = startSharpness;
      m_end = endSharpness;
    }

    public double this[int index] => index == 0 ? m_start : index == 1 ? m_end : throw new IndexOutOfRangeException();

    /// <summary>True unless both ends are valid numbers from 0 to MaximumValue.</summary>
    public bool IsNotValid => !(IsValidValue(m_start) && IsValidValue(m_end));

    static bool IsValidValue(double s) => RhinoMath.IsValidDouble(s) && s >= 0.0 && s <= MaximumValue;

    /// <summary>Maps a normalized value from 0 to 1 onto the sharpness range 0 to MaximumValue.</summary>
    public static double SharpnessFromNormalizedValue(double normalizedValue) => normalizedValue * MaximumValue;

    public bool Equals(SubDEdgeSharpness other) => m_start == other.m_start && m_end == other.m_end;
    public override bool Equals(object obj) => obj is SubDEdgeSharpness other && Equals(other);
    public override int GetHashCode() => m_start.GetHashCode() ^ (m_end.GetHashCode() * 397);
  }
}
