using Rhino.Geometry;

namespace Grasshopper2.Imaging.Raycasting.Shapes
{
  /// <summary>
  /// A shape that represents the entire XY plane.
  /// </summary>
  public sealed class InfiniteShape : Shape
  {
    /// <summary>Check if a point is within (possibly on the boundary of) the shape.</summary>
    /// <param name="x">X coordinate of the point to check.</param>
    /// <param name="y">Y coordinate of the point to check.</param>
    /// <returns><see langword="true"/> if the point is within the shape; otherwise <see langword="false"/>.</returns>
    public override bool IsCoincident(double x, double y)
    {
      // Every point of the plane belongs to this shape, so every box is totally covered and the
      // bounds are the infinite box.
      return true;
    }

    /// <summary>
    /// Check whether a box is within/outside/coincident with this shape.
    /// </summary>
    /// <param name="box">Box to check.</param>
    public override Overlap Overlap(Box box)
    {
      return Grasshopper2.Imaging.Raycasting.Overlap.Total;
    }

    /// <summary>Gets a box enclosing the bounding box of this shape.</summary>
    public override Box Bounds => Box.Infinite;
  }
}
