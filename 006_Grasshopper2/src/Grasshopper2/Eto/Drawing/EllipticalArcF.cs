using System;
using System.Runtime.InteropServices;

namespace Grasshopper2.Eto.Drawing
{
  /// <summary>
  /// An ellipse with arc start and sweep
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Sequential)]
  public struct EllipticalArcF : IComparable<EllipticalArcF>, IEquatable<EllipticalArcF>
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    public EllipticalArcF(EllipseF ellipse, float start, float sweep)
    {
      // No range is enforced, so start and sweep can be any degree value, including negative or
      // over 360.
      Ellipse = ellipse;
      Start = start;
      Sweep = sweep;
    }
    /// <summary>
    /// Represents the ellipse that contains this elliptical arc.
    /// </summary>
    public EllipseF Ellipse { get; set; }
    /// <summary>
    /// Gets or sets the starting angle of arc, in degrees.
    /// </summary>
    public float Start { get; set; }
    /// <summary>
    /// Gets or sets the sweep angle of arc, in degrees.
    /// </summary>
    public float Sweep { get; set; }

    /// <summary>
    /// Compares this EllipticalArcF to another by ellipse, start and sweep.
    /// </summary>
    public int CompareTo(EllipticalArcF other)
    {
      int result;
      // Arcs are ordered by ellipse first, then start, then sweep.
      if (0 != (result = Ellipse.CompareTo(other.Ellipse))) return result;
      if (0 != (result = Start.CompareTo(other.Start))) return result;
      if (0 != (result = Sweep.CompareTo(other.Sweep))) return result;
      return 0;
    }
    /// <summary>
    /// Tests whether this EllipticalArcF has the same parameters and location as an other.
    /// </summary>
    public bool Equals(EllipticalArcF other)
    {
      // The cheap scalar fields are compared before the ellipse.
      if (!Start.Equals(other.Start)) return false;
      if (!Sweep.Equals(other.Sweep)) return false;
      if (!Ellipse.Equals(other.Ellipse)) return false;
      return true;
    }
  }
}
