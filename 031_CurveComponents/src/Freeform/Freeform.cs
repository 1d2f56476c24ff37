/*
 * Declares option sets for free-form curve operations: how circular fillets are replaced, which
 * metric a fit uses, how curves are joined, how knots are spaced, how offset corners are handled,
 * which degree a tangent fit uses and how curves are tweened. The enums hold no logic. Most
 * members carry Grasshopper2 UI attributes that attach a display name, a description and a tint
 * string, but FittingMetric carries none.
 */
using Grasshopper2.UI;

namespace CurveComponents.Freeform;

/// <summary>
/// Members have implicit values from declaration order, Line = 0 through CurvatureBlend = 3, so
/// inserting or reordering members changes the integer behind every later one.
/// </summary>
public enum FilletAlternative
{
    [UiInfo("Replace circular fillets with chamfer lines.")]
    [UiTint("Teal 9")]
    Line,

    [UiInfo("Replace circular fillets with sharp corners.")]
    [UiTint("Teal 8")]
    Corner,

    [UiInfo("Replace circular fillets with tangent continuous blends.")]
    [UiTint("Blue 9")]
    TangencyBlend,

    [UiInfo("Replace circular fillets with curvature continuous blends.")]
    [UiTint("Blue 8")]
    CurvatureBlend,
}

/// <summary>
/// Its members carry no UI attributes, and their values follow declaration order: Tangents = 0,
/// Deviation = 1, Area = 2.
/// </summary>
public enum FittingMetric
{
    Tangents,
    Deviation,
    Area,
}

/// <summary>
/// Standard is 0, so it is also default(JoinMethod), and the three ordered variants take 1 to 3 in
/// declaration order.
/// </summary>
public enum JoinMethod
{
    [UiInfo("The default Rhino curve joining algorithm. Very fast, but does not respect input ordering.")]
    [UiTint("Green 9")]
    Standard,

    [UiName("First (Position)")]
    [UiInfo("Join curves in the order in which they are specified.")]
    [UiTint("Yellow 9")]
    FirstMatch,

    [UiName("First (Tangent)")]
    [UiInfo("Join curves in the order in which they are specified, but prefer tangent continuous transitions.")]
    [UiTint("Yellow 8")]
    FirstTangentMatch,

    [UiName("First (Curvature)")]
    [UiInfo("Join curves in the order in which they are specified, but prefer curvature continuous transitions.")]
    [UiTint("Yellow 7")]
    FirstCurvatureMatch,
}

/// <summary>
/// Values are grouped by tens: the clamped kinds are 1 to 3, and each periodic kind is its clamped
/// counterpart plus 10, so ClampedChordLength is 2 and PeriodicChordLength is 12. For 12, value %
/// 10 = 2 names the spacing rule and value / 10 = 1 marks periodic, while 2 / 10 = 0 marks clamped.
/// No member is 0, so default(KnotSpacing) matches no named member.
/// </summary>
public enum KnotSpacing
{
    [UiName("Clamped Uniform")]
    [UiInfo("Uniform spacing between knots regardless of control point distances.")]
    [UiTint("Lime4")]
    ClampedUniform = 1,

    [UiName("Clamped Chords")]
    [UiInfo("Spacing between knots derives from the Euclidean distance between control points.")]
    [UiTint("Lime5")]
    ClampedChordLength = 2,

    [UiName("Clamped Roots")]
    [UiInfo("Spacing between knots derives from the squareroots of the distances between control points.")]
    [UiTint("Lime6")]
    ClampedCentripetal = 3,

    [UiName("Periodic Uniform")]
    [UiInfo("Uniform spacing between knots regardless of control point distances.")]
    [UiTint("Yellow5")]
    PeriodicUniform = 11,

    [UiName("Periodic Chords")]
    [UiInfo("Spacing between knots derives from the Euclidean distance between control points.")]
    [UiTint("Yellow6")]
    PeriodicChordLength = 12,

    [UiName("Periodic Roots")]
    [UiInfo("Spacing between knots derives from the squareroots of the distances between control points.")]
    [UiTint("Yellow7")]
    PeriodicCentripetal = 13,
}

/// <summary>
/// Values are set explicitly from 0 to 5 in declaration order, so Segment is also
/// default(OffsetStyle), and moving a member in the source does not change its number.
/// </summary>
public enum OffsetStyle
{
    [UiName("Per-Segment")]
    [UiInfo("Segments are offset individually without any attempt to connect them.")]
    [UiTint("Gray4")]
    Segment = 0,

    [UiName("Sharp Corners")]
    [UiInfo("Sharp corners in the base curve are retained in the offset result.")]
    [UiTint("Grape5")]
    Sharp = 1,

    [UiName("Chamfer Corners")]
    [UiInfo("Sharp corners in the base curve are chamfered in the offset result.")]
    [UiTint("Pink5")]
    Chamfer = 2,

    [UiName("Round Corners")]
    [UiInfo("Corners in the base curve are rounded with a circular arc in the offset result.")]
    [UiTint("Orange5")]
    Round = 3,

    [UiName("Smooth Corners")]
    [UiInfo("Corners in the base curve are rounded with a smooth curve in the offset result.")]
    [UiTint("Yellow7")]
    Smooth = 4,

    [UiName("Loose")]
    [UiInfo("The control-point structure of the base curve is retained, yielding an approximation of the true offset.")]
    [UiTint("Lime6")]
    Loose = 5,
}

public enum TangentFitMethod
{
    [UiInfo("Create a degree=3 curve with three control-points per constraint.")]
    [UiTint("Orange6")]
    Degree3,

    [UiInfo("Fit a degree=5 curve with three control-points per constraint.")]
    [UiTint("Blue6")]
    Degree5,
}

public enum TweeningMethod
{
    [UiInfo("An isoparametric curve from a ruled surface constructed between two curves at a specified factor.")]
    [UiTint("Blue 6")]
    IsoCurve,

    [UiName("Mean Weights")]
    [UiInfo("A curve created by linearly interpolating between the control points and weights of two curves using an interpolation factor")]
    [UiTint("Cyan 6")]
    MeanWeights,
}
