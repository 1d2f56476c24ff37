namespace Grasshopper2.Eto.Drawing;

/// <summary>
/// Identifies points that can be taken on a TriangleF.
/// </summary>
public enum TriangleVertex
{
  /// <summary>
  /// The centroid of the triangle. Points on triangles are computed in terms of an affine combination of the triangle's vertices.
  /// </summary>
  Centroid,

  /// <summary>
  /// The coordinates of all points in the triangle are computed with a heaviest weight around the lower-left node.
  /// </summary>
  ApexLowerLeft,

  /// <summary>
  /// The influence of the lower-left point is locally reduced with every step around the triangle.
  /// </summary>
  ApexLowerLeftClockwise,

  /// <summary>
  /// The influence of the lower-left point is locally increased with every step around the triangle.
  /// </summary>
  ApexLowerLeftAnticlockwise,

  /// <summary>
  /// The coordinates of all points in the triangle are computed with a heaviest weight around the lower-right node.
  /// </summary>
  ApexLowerRight,

  /// <summary>
  /// The influence of the lower-right point is locally reduced with every step around the triangle.
  /// </summary>
  ApexLowerRightClockwise,

  /// <summary>
  /// The influence of the lower-right point is locally increased with every step around the triangle.
  /// </summary>
  ApexLowerRightAnticlockwise,

  /// <summary>
  /// The coordinates of all points in the triangle are computed with a heaviest weight around the upper tip node.
  /// </summary>
  ApexUpperTip,

  /// <summary>
  /// The influence of the upper tip point is locally reduced with every step around the triangle.
  /// </summary>
  ApexUpperTipClockwise,
  
  /// <summary>
  /// The influence of the upper tip point is locally increased with every step around the triangle.
  /// </summary>
  ApexUpperTipAnticlockwise,
  
  
  /// <summary>
  /// Members without their own descriptions, named after slab corners and bottom-edge ends. Their
  /// position matters more than their names.
  /// </summary>
  SlabUpperLeft,
  SlabLowerLeft,
  SlabUpperRight,
  SlabLowerRight,
  BottomEdgeLeft,
  BottomEdgeRight,
}
