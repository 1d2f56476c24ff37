namespace Grasshopper2.Eto.Drawing;

/// <summary>
/// Identifies the vertices, control points and reference points in a SlabF shape.
/// </summary>
public enum SlabVertex
{
  /// <summary>
  /// Point in the upper-left corner of the shape.
  /// </summary>
  UpperLeft00,

  /// <summary>
  /// Upper-left corner control point along the horizontal direction.
  /// </summary>
  UpperLeftdx,

  /// <summary>
  /// Upper-left corner control point along the vertical direction.
  /// </summary>
  UpperLeftdy,

  /// <summary>
  /// Point in the upper-right corner of the shape.
  /// </summary>
  UpperRight00,

  /// <summary>
  /// Upper-right corner control point along the horizontal direction.
  /// </summary>
  UpperRightdx,

  /// <summary>
  /// Upper-right corner control point along the vertical direction.
  /// </summary>
  UpperRightdy,

  /// <summary>
  /// Point in the lower-right corner of the shape.
  /// </summary>
  LowerRight00,

  /// <summary>
  /// Lower-right corner control point along the horizontal direction.
  /// </summary>
  LowerRightdx,

  /// <summary>
  /// Lower-right corner control point along the vertical direction.
  /// </summary>
  LowerRightdy,

  /// <summary>
  /// Point in the lower-left corner of the shape.
  /// </summary>
  LowerLeft00,

  /// <summary>
  /// Lower-left corner control point along the horizontal direction.
  /// </summary>
  LowerLeftdx,

  /// <summary>
  /// Lower-left corner control point along the vertical direction.
  /// </summary>
  LowerLeftdy,

  /// <summary>
  /// Point in the middle of the left edge of the shape.
  /// </summary>
  MiddleLeft,

  /// <summary>
  /// Point in the middle of the right edge of the shape.
  /// </summary>
  MiddleRight,
}
