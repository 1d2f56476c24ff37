namespace Grasshopper2.Eto.Drawing;

/// <summary>
/// Describe the classification of the shape.
/// </summary>
public enum BezierShapeClassification
{
  /// <summary>
  /// The classification is not applicable.
  /// </summary>
  Unknown,

  /// <summary>
  /// The shape is in a singular, unclassifiable state.
  /// </summary>
  Singular,

  /// <summary>
  /// The shape is not a closed shape, the control points are coincident, and the central point of the cubic curve balance against a concave side of the control axis.
  /// </summary>
  Arch,

  /// <summary>
  /// The shape is not a closed shape, the control points straddle the control axis, and the cubic curve does not cross the control axis.
  /// </summary>
  SingleInflection,

  /// <summary>
  /// The shape is not a closed shape, the control points straddle the control axis, and the cubic curve crosses the control axis twice.
  /// </summary>
  DoubleInflection,

  /// <summary>
  /// The shape is not a closed shape, the control points are coincident, and the central point of the cubic curve balances on the control point. This is the boundary condition between residual arch, single inflection, and double inflection shapes.
  /// </summary>
  Cusp,

  /// <summary>
  /// The shape is a simple, closed curve.
  /// </summary>
  Closed,

  /// <summary>
  /// The shape is a closed curve, with a loop centred on the shape anchor point. The first control point is between the shape's anchor point and the centre of the cubic curve.
  /// </summary>
  LoopAtStart,

  /// <summary>
  /// The shape is a closed curve, with a loop centred on the shape axial point. The second control point is between the shape's axial point and the centre of the cubic curve.
  /// </summary>
  LoopAtEnd,

  /// <summary>
  /// The shape is a closed curve, with a loop centred in the interior of the closed shape. There are control points within both the arch above the shape anchor point and the arch below the shape anchor point.
  /// </summary>
  LoopOnInterior,
}
