namespace Grasshopper2.Imaging.Raycasting
{
  /// <summary>
  /// Shapes are used in ray-casting to define boundaries in two dimensional space.
  /// Shapes can be checked for intersections with points in two dimensional space.
  /// The point is assumed to be on the XY plane (at Z = 0).
  /// </summary>
  public abstract class Shape
  {
    /// <summary>
    /// Check if a point is within (possibly on the boundary of) the shape.
    /// </summary>
    /// <param name="x">X coordinate of the point to check.</param>
    /// <param name="y">Y coordinate of the point to check.</param>
    /// <returns><see langword="true"/> if the point is within the shape; otherwise <see langword="false"/>.</returns>
    public abstract bool IsCoincident(double x, double y);

    /// <summary>Gets a box enclosing the bounding box of this shape.</summary>
    public abstract Box Bounds { get; }

    /// <summary>
    /// Check whether a box is within, outside or on the boundary of this shape.
    /// </summary>
    /// <param name="box">Box to check.</param>
    /// <returns>
    /// <see cref="Overlap.Total"/> if the shape contains the box.
    /// </returns>
    public abstract Overlap Overlap(Box box);
  }
}
