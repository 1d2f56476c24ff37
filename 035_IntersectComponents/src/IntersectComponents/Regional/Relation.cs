using Grasshopper2.UI;

namespace IntersectComponents.Regional {
  /// <summary>
  /// Containment of a shape with respect to a surface.
  /// </summary>
  public enum Relation {
    /// <summary>
    /// Containment is not supported for the provided shape types.
    /// </summary>
    [UiName("Unsupported")]
    [UiInfo("Indicates containment is not supported for the provided shape types.")]
    [UiTint("Gray5")]
    None = -1,
    /// <summary>
    /// The shape is fully inside the surface.
    /// </summary>
    [UiInfo("The shape is fully inside the surface.")]
    [UiTint("Lime7")]
    Inside = 0,
    /// <summary>
    /// The shape exists on both sides of the surface boundary.
    /// </summary>
    [UiInfo("The shape either intersects the surface or otherwise exists on both sides of the surface boundary.")]
    [UiTint("Orange7")]
    Crossing = 1,
    /// <summary>
    /// The shape is fully outside the surface.
    /// </summary>
    [UiInfo("The shape is fully outside the surface.")]
    [UiTint("Pink7")]
    Outside = 2
  }
}
