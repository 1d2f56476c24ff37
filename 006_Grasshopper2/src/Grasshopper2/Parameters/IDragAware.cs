namespace Grasshopper2.Parameters
{
  /// <summary>
  /// HitShape reports whether a drag ray hits the shape and returns the hit. DragShape then moves
  /// that hit by a motion vector and reports whether anything changed.
  /// </summary>
  public interface IDragAware
  {
    /// <summary>
    /// Box around the shape that can be dragged.
    /// </summary>
    Rhino.Geometry.BoundingBox DragBounds { get; }
    Boolean HitShape(DragRay ray, out DragHit hit);
    Boolean DragShape(Rhino.Geometry.Vector3d motion, DragHit hit);
  }
}
