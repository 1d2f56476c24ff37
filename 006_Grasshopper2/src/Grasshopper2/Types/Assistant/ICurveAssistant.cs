/*
 * Describes curve-like values without tying them to one .NET type. ICurve pairs a raw curve object
 * with the assistant that understands it and exposes common queries. ICurveAssistant takes every
 * curve as an object instance and handles conversion, measuring, editing, analysis and evaluation.
 * DiscontinuityLevel and CurvePlaneOrientation supply the enum values that these operations use.
 */
namespace Grasshopper2.Types.Assistant
{
  using System;
  using Rhino.Geometry;
  using Grasshopper2.UI;

  /// <summary>
  /// Curve holds the raw value as an object; Assistant is the interface that can act on that value.
  /// </summary>
  public interface ICurve
  {
    object Curve { get; }
    ICurveAssistant Assistant { get; }

    Curve ToRhinoCurve();

    bool Closed { get; }
    Interval Domain { get; }
    Interval[] Spans { get; }

    Point3d PointAt(double parameter);
    Vector3d TangentAt(double parameter);
  }

  /// <summary>
  /// Every member receives the curve as an untyped object, so one assistant can serve any curve
  /// representation whose Type it reports. ReimplementationBase links to another assistant.
  /// </summary>
  public interface ICurveAssistant
  {
    Type Type { get; }
    bool IsReimplementation { get; }
    ICurveAssistant ReimplementationBase { get; }

    NurbsCurve ConvertToNurbsCurve(object instance);
    Curve ConvertToRhinoCurve(object instance);
    Polyline ConvertToPolyline(object instance, double deviation, double angle);

    Interval GetDomain(object instance);
    /// <summary>
    /// Editing members return an object instead of changing anything through a parameter, so
    /// callers must take the returned value.
    /// </summary>
    object SetDomain(object instance, Interval domain);
    Interval[] GetSpans(object instance);
    double GetLength(object instance);
    void GetEndPoints(object instance, out Point3d start, out Point3d end);
    void GetEndTangents(object instance, out Vector3d start, out Vector3d end);
    BoundingBox BoundingBox(object instance);

    object[] Explode(object instance);
    object[] ExplodeRecursive(object instance);
    object Trim(object instance, Interval domain);
    /// <summary>
    /// Split hands back both pieces through out parameters; below and above are named relative to
    /// the split parameter.
    /// </summary>
    void Split(object instance, double parameter, out object below, out object above);
    object Extend(object instance, CurveExtension start, CurveExtension end);

    Discontinuity[] FindDiscontinuities(object instance, DiscontinuityLevel order);
    double[] FindInflections(object instance);
    double FindClosestParameter(object instance, Point3d point);
    double FindFurthestParameter(object instance, Point3d point);
    void FindPositionExtremes(object instance, Plane plane, out double minimum, out double maximum);
    void FindCurvatureExtremes(object instance, out double minimum, out double maximum);

    object FlipDirection(object instance);

    Point3d EvaluatePosition(object instance, double parameter);
    Vector3d EvaluateTangent(object instance, double parameter, CurveEvaluationSide side);
    Vector3d EvaluateCurvature(object instance, double parameter, CurveEvaluationSide side);
    Plane EvaluatePerpendicular(object instance, double parameter, CurveEvaluationSide side);
    Vector3d[] EvaluateDerivatives(object instance, double parameter, CurveEvaluationSide side, int count);

    /// <summary>
    /// Both conversions report success as a bool and put the value in an out parameter, so callers
    /// must check the bool before they use it.
    /// </summary>
    bool ParameterAtLength(object instance, double length, out double parameter);
    bool LengthAtParameter(object instance, double parameter, out double length);

    double[] DivideByCount(object instance, int count);
    double[] DivideByLength(object instance, double length);
    double[] DivideByDistance(object instance, double distance);

    double[] IntersectWith(object instance, Plane plane);

    bool IsLinear(object instance, double tolerance);
    /// <summary>
    /// This overload gives back the best-fit line and its deviation instead of testing against a
    /// tolerance; IsPlanar follows the same pattern.
    /// </summary>
    void IsLinear(object instance, out Line line, out double deviation);
    bool IsPlanar(object instance, double tolerance);
    void IsPlanar(object instance, out Plane plane, out double deviation);
    bool IsClosed(object instance);
    bool IsPeriodic(object instance);
  }

  /// <summary>
  /// None is zero, so an unset orientation reads as None.
  /// </summary>
  public enum CurvePlaneOrientation
  {
    None,
    Clockwise,
    AntiClockwise,
    Convergent,
    Divergent,
  }

  /// <summary>
  /// Members run from 0 to 6 in order of rising continuity, from G0 to G∞. FindDiscontinuities
  /// takes one of them as its order argument. The attributes supply the name, info and tint shown
  /// in the UI.
  /// </summary>
  public enum DiscontinuityLevel
  {
    [UiName("G0 Position")]
    [UiInfo("The curve is fully discontinuous. This marks dangling curve ends.")]
    [UiTint("Red6")]
    G0_Position,

    [UiName("G1 Tangency")]
    [UiInfo("There's positional continuity, but the tangent changes suddenly.")]
    [UiTint("Orange6")]
    G1_Tangency,

    [UiName("G2 Curvature")]
    [UiInfo("There's tangential continuity, but the curvature changes suddenly.")]
    [UiTint("Yellow8")]
    G2_Curvature,

    [UiName("G3 Jerk")]
    [UiInfo("There's curvature continuity, but the first curvature derivative changes suddenly.")]
    [UiTint("Lime6")]
    G3_Jerkature,

    [UiName("G4 Yank")]
    [UiInfo("The second curvature derivative changes suddenly.")]
    [UiTint("Green6")]
    G4_Yankature,

    [UiName("G5+ Smooth")]
    [UiInfo("The curve is continuous up to at least the second curvature derivative.")]
    [UiTint("Blue5")]
    G5_Smooth,

    [UiName("G∞ Infinite")]
    [UiInfo("The curve is infinitely continuous, this only happens on the interior of spans.")]
    [UiTint("Gray5")]
    GInfinity,
  }
}
