namespace Grasshopper2.Eto.Drawing;

/// <summary>
///     Identifies the vertices, control points and reference points in a BalloonF shape.
/// </summary>
public enum BalloonVertex
{
  /// <summary>
  /// Point in the upper-left corner of the rectangular portion of the shape.
  /// </summary>
  UpperLeft00,

  /// <summary>
  /// Upper-left corner control point for the east edge of the rectangle.
  /// </summary>
  UpperLeftdx,

  /// <summary>
  /// Upper-left corner control point for the north edge of the rectangle.
  /// </summary>
  UpperLeftdy,

  /// <summary>
  /// Point in the upper-right corner of the rectangular portion of the shape.
  /// </summary>
  UpperRight00,

  /// <summary>
  /// Upper-right corner control point for the west edge of the rectangle.
  /// </summary>
  UpperRightdx,

  /// <summary>
  /// Upper-right corner control point for the north edge of the rectangle.
  /// </summary>
  UpperRightdy,

  /// <summary>
  /// Point in the lower-right corner of the rectangular portion of the shape.
  /// </summary>
  LowerRight00,

  /// <summary>
  /// Lower-right corner control point for the west edge of the rectangle.
  /// </summary>
  LowerRightdx,

  /// <summary>
  /// Lower-right corner control point for the south edge of the rectangle.
  /// </summary>
  LowerRightdy,

  /// <summary>
  /// Point in the lower-left corner of the rectangular portion of the shape.
  /// </summary>
  LowerLeft00,

  /// <summary>
  /// Lower-left corner control point for the east edge of the rectangle.
  /// </summary>
  LowerLeftdx,

  /// <summary>
  /// Lower-left corner control point for the south edge of the rectangle.
  /// </summary>
  LowerLeftdy,

  /// <summary>
  /// Point on the bottom edge of the rectangle, at the X position of the 
  /// centre of the balloon tip. This is the reference point if the 
  /// balloon is pointing straight down, and is the X centre point of the
  /// rounded corners when the balloon is in the blunt state.
  /// </summary>
  TipMiddle,

  /// <summary>
  /// Point on the left edge of the tip, representing the X (or Y) coordinate of the edge of the rounded corners
  /// of the balloon.
  /// </summary>
  TipLeft,

  /// <summary>
  /// Point on the right edge of the tip, representing the X (or Y) coordinate of the edge of the rounded corners
  /// of the balloon.
  /// </summary>
  TipRight,
}
