using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Display
{
  /// <summary>
  /// Enumeration that defines different supported face display styles. 
  /// </summary>
  public enum FaceKind
  {
    /// <summary>
    /// Flat, planar natural edges.
    /// </summary>
    PlanarNatural,

    /// <summary>
    /// Curved face natural edges.
    /// </summary>
    CurvedNatural,

    /// <summary>
    /// Flat, planar face with trimmed edges.
    /// </summary>
    PlanarTrimmed,

    /// <summary>
    /// Curved face with trimmed edges.
    /// </summary>
    CurvedTrimmed
  }
}
