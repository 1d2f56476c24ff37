namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Defines what kind of object the <see cref="LineProjection.LineGizmo"/> is intersecting with.
  /// </summary>
  public enum LineExtent
  {
    /// <summary>
    /// Line gizmo is a segment.
    /// </summary>
    Segment,

    /// <summary>
    /// Line gizmo is a ray.
    /// </summary>
    Ray,

    /// <summary>
    /// Line gizmo is a line.
    /// </summary>
    Line
  }
}
