namespace Grasshopper2.Eto.Drawing;

/// <summary>
/// Describes the relation of two shapes to one another.
/// </summary>
public enum ShapeRelation
{
  /// <summary>
  /// The shapes are coincident every where.
  /// </summary>
  Coincident,
  
  /// <summary>
  /// The two shapes intersect at one or more points.
  /// </summary>
  Intersecting,

  /// <summary>
  /// The two shapes do not intersect at any point.
  /// </summary>
  Disjoint,

  /// <summary>
  /// The first shape is strictly inside the bounds of the second shape.
  /// </summary>
  AInsideB,

  /// <summary>
  /// The second shape is strictly inside the bounds of the first shape.
  /// </summary>
  BInsideA,
}
