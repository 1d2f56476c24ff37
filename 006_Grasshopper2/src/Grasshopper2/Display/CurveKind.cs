using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Display
{
  /// <summary>
  /// Enumeration that defines different supported curve display styles. 
  /// </summary>
  public enum CurveKind
  {
    /// <summary>
    /// A regular curve fragment, drawn differently to edges and trims.
    /// </summary>
    Curve,

    /// <summary>
    /// An edge that lives outside a shape or face.
    /// </summary>
    NakedEdge,

    /// <summary>
    /// An edge that lives inside a shape.
    /// </summary>
    InnerEdge,

    /// <summary>
    /// A trim that lives outside of a face.
    /// </summary>
    NakedTrim,

    /// <summary>
    /// A trim that lives inside of a face.
    /// </summary>
    InnerTrim,

    /// <summary>
    /// An edge on a non-manifold or mismatched shape.
    /// </summary>
    NonManifold,

    /// <summary>
    /// An isoline from a shape or surface.
    /// </summary>
    Isocurve
  }
}
