using System;

using Rhino.Geometry;

namespace Grasshopper.Types.Assistant {

  /// <summary>
  /// A curve assistant is able to work with a specific curve type.
  /// </summary>
  public abstract class CurveAssistant<T> : ICurveAssistant {

    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    protected CurveAssistant() : this(null) {}

    /// <summary>
    /// Initializes a new instance with a reimplementation base.
    /// </summary>
    internal CurveAssistant(ICurveAssistant? baseAssistant) {
      // Captured once from the type argument, so it matches the type the explicit interface
      // members cast to.
      Type = typeof(T);
      // A base assistant makes this one a reimplementation, and a null base makes it an ordinary
      // one.
      IsReimplementation = baseAssistant is not null;
      ReimplementationBase = baseAssistant;
    }

    /// <summary>
    /// Gets whether this assistant forwards to the assistant of a base type.
    /// </summary>
    public bool IsReimplementation { get; }

    /// <summary>
    /// Gets the assistant this assistant forwards to, if any.
    /// </summary>
    public ICurveAssistant? ReimplementationBase { get; }

    /// <summary>
    /// The type processed by this curve assistant. This should
    /// not change throughout its lifetime.
    /// </summary>
    public Type Type { get; }

    /// <summary>
    /// Converts the current instance to an implementation of <c>NurbsCurve</c>, if possible.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <returns>A valid instance, or <c>null</c> if conversion failed.</returns>
    public abstract NurbsCurve? ConvertToNurbsCurve(T instance);
    /// <summary>
    /// Each explicit interface member casts the untyped instance to T before forwarding. Passing an
    /// object of another type throws InvalidCastException here, before the typed override runs.
    /// </summary>
    NurbsCurve? ICurveAssistant.ConvertToNurbsCurve(object instance) => ConvertToNurbsCurve((T)instance);

    /// <summary>
    /// Converts the current instance to an implementation of <c>Curve</c>, if possible.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <returns>A valid instance, or <c>null</c> if conversion failed.</returns>
    public abstract Curve? ConvertToRhinoCurve(T instance);
    /// <summary>
    /// Same cast-and-forward pattern as the NurbsCurve conversion.
    /// </summary>
    Curve? ICurveAssistant.ConvertToRhinoCurve(object instance) => ConvertToRhinoCurve((T)instance);

    /// <summary>
    /// Converts the current instance to an implementation of <c>Polyline</c>, if possible.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="deviation">The meshing deviation.</param>
    /// <param name="angle">The meshing angle.</param>
    /// <returns>A valid instance, or <c>null</c> if conversion failed.</returns>
    public abstract Polyline? ConvertToPolyline(T instance, double deviation, double angle);
    /// <summary>
    /// Deviation and angle pass through unchanged; checking their range is left to the typed
    /// override.
    /// </summary>
    Polyline? ICurveAssistant.ConvertToPolyline(object instance, double deviation, double angle) => ConvertToPolyline((T)instance, deviation, angle);

    /// <summary>
    /// Explodes the curve assuming no sub-components include multi-segmented curves.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <returns>An array of fragment curves exploded from the original. The array can be empty.</returns>
    public abstract object[] Explode(T instance);
    /// <summary>
    /// Returns object[] rather than T[], because the fragments may be of other types than the curve
    /// being exploded.
    /// </summary>
    object[] ICurveAssistant.Explode(object instance) => Explode((T)instance);

    /// <summary>
    /// Explodes the curve looking for the deepest path.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <returns>An array of fragment curves exploded from the original. The array can be empty.</returns>
    public abstract object[] ExplodeRecursive(T instance);
    /// <summary>
    /// Forwards to the deep explode. The shallow Explode assumes there are no nested multi-segment
    /// parts.
    /// </summary>
    object[] ICurveAssistant.ExplodeRecursive(object instance) => ExplodeRecursive((T)instance);

    /// <summary>
    /// Finds a number of equi-distant points along the length of the curve.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="count">The number of divisions.</param>
    /// <returns>An array of curve parameters.</returns>
    public abstract double[] DivideByCount(T instance, int count);
    /// <summary>
    /// The count passes through unchecked, so zero or negative counts are left to the typed
    /// override.
    /// </summary>
    double[] ICurveAssistant.DivideByCount(object instance, int count) => DivideByCount((T)instance, count);

    /// <summary>
    /// Finds a number of equi-distant points along the length of the curve.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="length">The desired distance in between points.</param>
    /// <returns>An array of curve parameters.</returns>
    public abstract double[] DivideByLength(T instance, double length);
    /// <summary>
    /// The length passes through unchecked, so zero or negative lengths are left to the typed
    /// override.
    /// </summary>
    double[] ICurveAssistant.DivideByLength(object instance, double length) => DivideByLength((T)instance, length);

    /// <summary>
    /// Finds a number of asymmetrical points along the length of the curve.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="distance">The desired distance in between points.</param>
    /// <returns>An array of curve parameters.</returns>
    public abstract double[] DivideByDistance(T instance, double distance);
    /// <summary>
    /// The distance passes through unchecked, so zero or negative distances are left to the typed
    /// override.
    /// </summary>
    double[] ICurveAssistant.DivideByDistance(object instance, double distance) => DivideByDistance((T)instance, distance);

    /// <summary>
    /// Calculates all intersections against a single plane.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="plane">The plane to intersect with.</param>
    /// <returns>An array of curve parameters.</returns>
    public abstract double[] IntersectWith(T instance, Plane plane);
    /// <summary>
    /// Intersection results are curve parameters, not points. Callers evaluate them through
    /// EvaluatePosition.
    /// </summary>
    double[] ICurveAssistant.IntersectWith(object instance, Plane plane) => IntersectWith((T)instance, plane);

    /// <summary>
    /// Flips the curve with noo regard for the direction.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <returns>A newly flipped instance, or <c>null</c> if flipping failed.</returns>
    public abstract object? FlipDirection(T instance);
    /// <summary>
    /// Flipping returns a new object, or null on failure. The input instance is passed on as is.
    /// </summary>
    object? ICurveAssistant.FlipDirection(object instance) => FlipDirection((T)instance);

    /// <summary>
    /// Flips the curve according to the direction guide.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="guide">The direction guide.</param>
    /// <returns>A newly flipped instance, or <c>null</c> if flipping failed.</returns>
    public abstract object? FlipDirection(T instance, Vector3d guide);
    /// <summary>
    /// Guided flip, where the vector decides whether to flip.
    /// </summary>
    object? ICurveAssistant.FlipDirection(object instance, Vector3d guide) => FlipDirection((T)instance, guide);

    /// <summary>
    /// Flips the curve according to the plane guide.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="guide">The plane guide.</param>
    /// <param name="orientation">The orientation to use.</param>
    /// <returns>A newly flipped instance, or <c>null</c> if flipping failed.</returns>
    public abstract object? FlipDirection(T instance, Plane guide, CurvePlaneOrientation orientation);
    /// <summary>
    /// Plane-guided flip, where the orientation decides how the plane is read.
    /// </summary>
    object? ICurveAssistant.FlipDirection(object instance, Plane guide, CurvePlaneOrientation orientation) => FlipDirection((T)instance, guide, orientation);

    /// <summary>
    /// Sets the domain of the curve, if allowed.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="domain">The new domain.</param>
    /// <returns>A modified variant of <paramref name="instance"/>, or <c>null</c> if setting failed.</returns>
    public abstract object? SetDomain(T instance, Interval domain);
    /// <summary>
    /// SetDomain returns a modified variant, or null, rather than changing the input.
    /// </summary>
    object? ICurveAssistant.SetDomain(object instance, Interval domain) => SetDomain((T)instance, domain);

    /// <summary>
    /// Trims the curve to the desired interval.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="domain">The trimming interval.</param>
    /// <returns>A newly constructed instance, or <c>null</c> if trimming failed.</returns>
    public abstract object? Trim(T instance, Interval domain);
    /// <summary>
    /// The trim interval is in the curve's own parameter space, as reported by GetDomain.
    /// </summary>
    object? ICurveAssistant.Trim(object instance, Interval domain) => Trim((T)instance, domain);

    /// <summary>
    /// Splits the curve at the specified parameter.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="parameter">The curve parameter to split at.</param>
    /// <param name="below">The parameter space below the split point.</param>
    /// <param name="above">The parameter space above the split point.</param>
    public abstract void Split(T instance, double parameter, out object? below, out object? above);
    /// <summary>
    /// Both halves come back as out parameters, and either may be null when splitting fails.
    /// </summary>
    void ICurveAssistant.Split(object instance, double parameter, out object? below, out object? above) => Split((T)instance, parameter, out below, out above);

    /// <summary>
    /// Extends the curve, if possible.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="start">The extension of the curve start, if any.</param>
    /// <param name="end">The extension of the curve end, if any.</param>
    /// <returns>A newly constructed instance, or <c>null</c> if extension failed.</returns>
    public abstract object? Extend(T instance, CurveExtension start, CurveExtension end);
    /// <summary>
    /// Each end has its own extension. CurveExtension.Zero leaves that end as it is.
    /// </summary>
    object? ICurveAssistant.Extend(object instance, CurveExtension start, CurveExtension end) => Extend((T)instance, start, end);

    /// <summary>
    /// Determines whether the curve is linear within a tolerance.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="tolerance">The tolerance to validate against.</param>
    /// <returns><c>true</c> if linear within <c>tolerance</c>; <c>false</c> otherwise.</returns>
    public abstract bool IsLinear(T instance, double tolerance);
    /// <summary>
    /// Tolerance test. The overload below reports the fit line and deviation instead.
    /// </summary>
    bool ICurveAssistant.IsLinear(object instance, double tolerance) => IsLinear((T)instance, tolerance);

    /// <summary>
    /// Determines whether the curve is linear.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="line">The determined fit line.</param>
    /// <param name="deviation">The determined deviation.</param>
    public abstract void IsLinear(T instance, out Line line, out double deviation);
    /// <summary>
    /// Reports the best-fit line and its deviation, leaving the caller to judge linearity.
    /// </summary>
    void ICurveAssistant.IsLinear(object instance, out Line line, out double deviation) => IsLinear((T)instance, out line, out deviation);

    /// <summary>
    /// Determines whether the curve is planar within a tolerance.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="tolerance">The tolerance to validate against.</param>
    /// <returns><c>true</c> if planar within <c>tolerance</c>; <c>false</c> otherwise.</returns>
    public abstract bool IsPlanar(T instance, double tolerance);
    /// <summary>
    /// Tolerance test. The overload below reports the fit plane and deviation instead.
    /// </summary>
    bool ICurveAssistant.IsPlanar(object instance, double tolerance) => IsPlanar((T)instance, tolerance);

    /// <summary>
    /// Determines whether the curve is planar.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="plane">The determined fit plane.</param>
    /// <param name="deviation">The determined deviation.</param>
    public abstract void IsPlanar(T instance, out Plane plane, out double deviation);
    /// <summary>
    /// Reports the best-fit plane and its deviation, leaving the caller to judge planarity.
    /// </summary>
    void ICurveAssistant.IsPlanar(object instance, out Plane plane, out double deviation) => IsPlanar((T)instance, out plane, out deviation);

    /// <summary>
    /// Determines whether this curve is closed.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <returns><c>true</c> if the curve is closed; <c>false</c> otherwise.</returns>
    public abstract bool IsClosed(T instance);
    /// <summary>
    /// Forwards the closed test to the typed override.
    /// </summary>
    bool ICurveAssistant.IsClosed(object instance) => IsClosed((T)instance);

    /// <summary>Determines whether this curve is periodic.</summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <returns><c>true</c> if the curve is periodic; <c>false</c> otherwise.</returns>
    public abstract bool IsPeriodic(T instance);
    /// <summary>
    /// Forwards the periodic test to the typed override.
    /// </summary>
    bool ICurveAssistant.IsPeriodic(object instance) => IsPeriodic((T)instance);

    /// <summary>
    /// Determines whether a specific parameter is continuous.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="parameter">The parameter to test.</param>
    /// <param name="continuity">The continuity type to test for.</param>
    public abstract bool IsContinuous(T instance, double parameter, Continuity continuity);
    /// <summary>
    /// Tests a single parameter for the given continuity kind.
    /// </summary>
    bool ICurveAssistant.IsContinuous(object instance, double parameter, Continuity continuity) => IsContinuous((T)instance, parameter, continuity);

    /// <summary>
    /// Gets the parameter domain of the curve.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <returns>A curve parameter domain.</returns>
    public abstract Interval GetDomain(T instance);
    /// <summary>
    /// The domain sets the valid range for every parameter taken or returned by the other members.
    /// </summary>
    Interval ICurveAssistant.GetDomain(object instance) => GetDomain((T)instance);

    /// <summary>Gets the span parameters of this curve.</summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <returns>An array of curve parameter spans.</returns>
    public abstract Interval[] GetSpans(T instance);
    /// <summary>
    /// One interval for each span of the curve.
    /// </summary>
    Interval[] ICurveAssistant.GetSpans(object instance) => GetSpans((T)instance);

    /// <summary>
    /// Calculates the closest parameter on this curve to a test point in 3D space.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="point">The point to test for.</param>
    /// <returns>A curve parameter.</returns>
    public abstract double FindClosestParameter(T instance, Point3d point);
    /// <summary>
    /// Returns a parameter, not a point.
    /// </summary>
    double ICurveAssistant.FindClosestParameter(object instance, Point3d point) => FindClosestParameter((T)instance, point);

    /// <summary>
    /// Calculates the furthest parameter on this curve from a test point in 3D space.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="point">The point to test for.</param>
    /// <returns>A curve parameter.</returns>
    public abstract double FindFurthestParameter(T instance, Point3d point);
    /// <summary>
    /// Returns the parameter of the point farthest from the test point.
    /// </summary>
    double ICurveAssistant.FindFurthestParameter(object instance, Point3d point) => FindFurthestParameter((T)instance, point);

    /// <summary>
    /// Finds all discontinuities along the curve.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <returns>An array of discontinuities.</returns>
    public abstract CurveDiscontinuity[] FindDiscontinuities(T instance, Continuity continuityLimit);
    /// <summary>
    /// Only discontinuities up to the given continuity limit are reported.
    /// </summary>
    CurveDiscontinuity[] ICurveAssistant.FindDiscontinuities(object instance, Continuity continuityLimit) => FindDiscontinuities((T)instance, continuityLimit);

    /// <summary>
    /// Determines the extreme points of this curve relative to an input plane.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="plane">The plane to test for extremes against.</param>
    /// <param name="minimum">The minimum parameter.</param>
    /// <param name="maximum">The maximum parameter.</param>
    public abstract void FindPositionExtremes(T instance, Plane plane, out double minimum, out double maximum);
    /// <summary>
    /// The minimum and maximum are parameters, measured relative to the plane.
    /// </summary>
    void ICurveAssistant.FindPositionExtremes(object instance, Plane plane, out double minimum, out double maximum) => FindPositionExtremes((T)instance, plane, out minimum, out maximum);

    /// <summary>
    /// Determines the extreme points of this curve relative to curvature.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="minimum">The minimum parameter.</param>
    /// <param name="maximum">The maximum parameter.</param>
    public abstract void FindCurvatureExtremes(T instance, out double minimum, out double maximum);
    /// <summary>
    /// The minimum and maximum are parameters, found by curvature.
    /// </summary>
    void ICurveAssistant.FindCurvatureExtremes(object instance, out double minimum, out double maximum) => FindCurvatureExtremes((T)instance, out minimum, out maximum);

    /// <summary>
    /// Determines all of the points of inflection on this curve.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <returns>An array of curve parameters.</returns>
    public abstract double[] FindInflections(T instance);
    /// <summary>
    /// Returns the inflection parameters, which may be an empty array.
    /// </summary>
    double[] ICurveAssistant.FindInflections(object instance) => FindInflections((T)instance);

    /// <summary>
    /// Gets the start and end reference of this curve.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="start">The start point.</param>
    /// <param name="end">The end point.</param>
    public abstract void GetEndPoints(T instance, out Point3d start, out Point3d end);
    /// <summary>
    /// Returns the start and end points through out parameters.
    /// </summary>
    void ICurveAssistant.GetEndPoints(object instance, out Point3d start, out Point3d end) => GetEndPoints((T)instance, out start, out end);

    /// <summary>
    /// Gets the tangent vectors at the start and end of this curve.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="start">The start tangent</param>
    /// <param name="end">The end tangent</param>
    public abstract void GetEndTangents(T instance, out Vector3d start, out Vector3d end);
    /// <summary>
    /// Returns the start and end tangents through out parameters.
    /// </summary>
    void ICurveAssistant.GetEndTangents(object instance, out Vector3d start, out Vector3d end) => GetEndTangents((T)instance, out start, out end);

    /// <summary>Gets the bounding box of the curve.</summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <returns>An unoriented bounding box.</returns>
    public abstract BoundingBox BoundingBox(T instance);
    /// <summary>
    /// Axis-aligned bounding box, not oriented to the curve.
    /// </summary>
    BoundingBox ICurveAssistant.BoundingBox(object instance) => BoundingBox((T)instance);

    /// <summary>
    /// Calculates a point on a curve at a parameter.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="parameter">The parameter to evaluate.</param>
    /// <returns>A point location in 3D space.</returns>
    public abstract Point3d EvaluatePosition(T instance, double parameter);
    /// <summary>
    /// The parameter is expected to lie within GetDomain.
    /// </summary>
    Point3d ICurveAssistant.EvaluatePosition(object instance, double parameter) => EvaluatePosition((T)instance, parameter);

    /// <summary>
    /// Calculates the tangent vector of a curve at a parameter.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="parameter">The parameter to evaluate.</param>
    /// <param name="side">The side of evaluation.</param>
    /// <returns>A unitized vector tangent.</returns>
    public abstract Vector3d EvaluateTangent(T instance, double parameter, CurveEvaluationSide side);
    /// <summary>
    /// The side picks the left or right limit at a parameter where the curve is discontinuous.
    /// </summary>
    Vector3d ICurveAssistant.EvaluateTangent(object instance, double parameter, CurveEvaluationSide side) => EvaluateTangent((T)instance, parameter, side);

    /// <summary>
    /// Calculates the curvature vector of a curve at a parameter.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="parameter">The parameter to evaluate.</param>
    /// <param name="side">The side of evaluation.</param>
    /// <returns>A vector curvature.</returns>
    public abstract Vector3d EvaluateCurvature(T instance, double parameter, CurveEvaluationSide side);
    /// <summary>
    /// The side picks the left or right limit, as it does for tangents.
    /// </summary>
    Vector3d ICurveAssistant.EvaluateCurvature(object instance, double parameter, CurveEvaluationSide side) => EvaluateCurvature((T)instance, parameter, side);

    /// <summary>
    /// Calculates a perpendicular frame at a parameter on a curve.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="parameter">The parameter to evaluate.</param>
    /// <param name="side">The side of evaluation.</param>
    /// <returns>A unitized perpendicular plane.</returns>
    public abstract Plane EvaluatePerpendicular(T instance, double parameter, CurveEvaluationSide side);
    /// <summary>
    /// The side picks the left or right limit, as it does for tangents.
    /// </summary>
    Plane ICurveAssistant.EvaluatePerpendicular(object instance, double parameter, CurveEvaluationSide side) => EvaluatePerpendicular((T)instance, parameter, side);

    /// <summary>
    /// Calculates the derivatives of a curve at a parameter.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="parameter">The parameter to evaluate.</param>
    /// <param name="side">The side of evaluation.</param>
    /// <param name="count">The depth count of derivative.</param>
    /// <returns>An array of vector directions.</returns>
    public abstract Vector3d[] EvaluateDerivatives(T instance, double parameter, CurveEvaluationSide side, int count);
    /// <summary>
    /// The count sets how many derivatives are requested.
    /// </summary>
    Vector3d[] ICurveAssistant.EvaluateDerivatives(object instance, double parameter, CurveEvaluationSide side, int count) => EvaluateDerivatives((T)instance, parameter, side, count);

    /// <summary>
    /// Calculates the total length of this curve.
    /// </summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <returns>A finite length.</returns>
    public abstract double GetLength(T instance);
    /// <summary>
    /// Forwards the length request to the typed override.
    /// </summary>
    double ICurveAssistant.GetLength(object instance) => GetLength((T)instance);

    /// <summary>Converts a length to a curve parameter.</summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="length">The length to look for.</param>
    /// <param name="parameter">The parameter on the curve.</param>
    /// <returns>
    /// <c>true</c> if successful; parameter will contain the result.
    /// <c>false</c> on error; parameter will not be set.
    /// </returns>
    public abstract bool LengthToParameter(T instance, double length, out double parameter);
    bool ICurveAssistant.ParameterToLength(object instance, double length, out double parameter) => LengthToParameter((T)instance, length, out parameter);

    /// <summary>Converts a parameter to a length from the parameter.</summary>
    /// <param name="instance">The instance handled by this assistant.</param>
    /// <param name="parameter">The parameter on the curve.</param>
    /// <param name="length">The length of this curve from the parameter to the end of the curve.</param>
    /// <returns>
    /// <c>true</c> if successful; parameter will contain the result.
    /// <c>false</c> on error; parameter will not be set.
    /// </returns>
    public abstract bool ParameterToLength(T instance, double parameter, out double length);
    bool ICurveAssistant.LengthToParameter(object instance, double parameter, out double length) => ParameterToLength((T)instance, parameter, out length);
  }

  /// <summary>
  /// Defines a curve discontinuity.
  /// </summary>
  public readonly struct CurveDiscontinuity {

    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public CurveDiscontinuity(double parameter, Continuity kind) {
      // Stores the parameter where continuity breaks.
      Parameter = parameter;
      // Stores the kind of continuity that breaks there.
      Kind = kind;
    }

    /// <summary>
    /// The curve parameter of the discontinuity.
    /// </summary>
    public double Parameter { get; }

    /// <summary>
    /// The type of discontinuity.
    /// </summary>
    public Continuity Kind { get; }
  }
}
