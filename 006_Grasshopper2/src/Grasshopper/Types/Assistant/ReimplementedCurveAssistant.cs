/*
 * Adapts a curve assistant written for a base type TBase so that it serves a derived type T. Each
 * abstract operation of CurveAssistant<T> is overridden to pass the instance, unchanged, to the
 * wrapped base assistant and return its result as is. Because T derives from TBase, every T goes
 * to the base's typed methods without a cast. The only state is the base reference set in the
 * constructor, so calls may come in any order and behave as the base would for the same object.
 */
using System;

using Rhino.Geometry;

namespace Grasshopper.Types.Assistant {

  /// <summary>
  /// The constraint T : TBase is what lets each override below hand a T to a method that expects a
  /// TBase.
  /// </summary>
  internal sealed class ReimplementedCurveAssistant<T, TBase>
  : CurveAssistant<T>
  where T : TBase {

    /// <summary>
    /// The base constructor receives the assistant first and records it as ReimplementationBase,
    /// setting IsReimplementation to true for any non-null value. A null argument then throws
    /// ArgumentNullException here, so no instance exists without a base to forward to.
    /// </summary>
    public ReimplementedCurveAssistant(CurveAssistant<TBase> baseAssistant) : base(baseAssistant) {
      Base = baseAssistant ?? throw new ArgumentNullException(nameof(baseAssistant));
    }
    /// <summary>
    /// Kept with its typed signature, apart from the interface-typed ReimplementationBase, so the
    /// calls below bind to the base's typed overrides rather than its object-based interface
    /// members, which would cast the instance again.
    /// </summary>
    private CurveAssistant<TBase> Base { get; }

    /// <summary>
    /// Conversions return the base's result directly, including null when the base reports a failed
    /// conversion.
    /// </summary>
    public override NurbsCurve? ConvertToNurbsCurve(T instance) => Base.ConvertToNurbsCurve(instance);
    public override Curve? ConvertToRhinoCurve(T instance) => Base.ConvertToRhinoCurve(instance);
    public override Polyline? ConvertToPolyline(T instance, double deviation, double angle) => Base.ConvertToPolyline(instance, deviation, angle);

    /// <summary>
    /// Fragments come from the base assistant, so their element types are whatever it produces for
    /// a TBase; nothing here converts them toward T.
    /// </summary>
    public override object[] Explode(T instance) => Base.Explode(instance);
    public override object[] ExplodeRecursive(T instance) => Base.ExplodeRecursive(instance);

    public override double[] DivideByCount(T instance, int count) => Base.DivideByCount(instance, count);
    public override double[] DivideByLength(T instance, double length) => Base.DivideByLength(instance, length);
    public override double[] DivideByDistance(T instance, double distance) => Base.DivideByDistance(instance, distance);

    public override double[] IntersectWith(T instance, Plane plane) => Base.IntersectWith(instance, plane);

    /// <summary>
    /// Flip, trim, extend and set-domain results are the base's output returned untouched, and so
    /// is a null that signals failure.
    /// </summary>
    public override object? FlipDirection(T instance) => Base.FlipDirection(instance);
    public override object? FlipDirection(T instance, Vector3d guide) => Base.FlipDirection(instance, guide);
    public override object? FlipDirection(T instance, Plane guide, CurvePlaneOrientation orientation) => Base.FlipDirection(instance, guide, orientation);

    public override object? Trim(T instance, Interval domain) => Base.Trim(instance, domain);
    /// <summary>
    /// Both out values are assigned by the base call itself, with no adjustment afterwards.
    /// </summary>
    public override void Split(T instance, double parameter, out object? below, out object? above) => Base.Split(instance, parameter, out below, out above);
    public override object? Extend(T instance, CurveExtension start, CurveExtension end) => Base.Extend(instance, start, end);

    public override bool IsLinear(T instance, double tolerance) => Base.IsLinear(instance, tolerance);
    public override void IsLinear(T instance, out Line line, out double deviation) => Base.IsLinear(instance, out line, out deviation);

    public override bool IsPlanar(T instance, double tolerance) => Base.IsPlanar(instance, tolerance);
    public override void IsPlanar(T instance, out Plane plane, out double deviation) => Base.IsPlanar(instance, out plane, out deviation);

    public override bool IsClosed(T instance) => Base.IsClosed(instance);
    public override bool IsPeriodic(T instance) => Base.IsPeriodic(instance);
    public override bool IsContinuous(T instance, double parameter, Continuity continuity) => Base.IsContinuous(instance, parameter, continuity);

    /// <summary>
    /// Domain, spans and every parameter-returning method here come from the same base assistant,
    /// so they share one parameterisation of the instance.
    /// </summary>
    public override Interval GetDomain(T instance) => Base.GetDomain(instance);
    public override object? SetDomain(T instance, Interval domain) => Base.SetDomain(instance, domain);
    public override Interval[] GetSpans(T instance) => Base.GetSpans(instance);

    public override double FindClosestParameter(T instance, Point3d point) => Base.FindClosestParameter(instance, point);
    public override double FindFurthestParameter(T instance, Point3d point) => Base.FindFurthestParameter(instance, point);
    public override CurveDiscontinuity[] FindDiscontinuities(T instance, Continuity continuityLimit) => Base.FindDiscontinuities(instance, continuityLimit);
    public override void FindPositionExtremes(T instance, Plane plane, out double minimum, out double maximum) => Base.FindPositionExtremes(instance, plane, out minimum, out maximum);
    public override void FindCurvatureExtremes(T instance, out double minimum, out double maximum) => Base.FindCurvatureExtremes(instance, out minimum, out maximum);
    public override double[] FindInflections(T instance) => Base.FindInflections(instance);

    public override void GetEndPoints(T instance, out Point3d start, out Point3d end) => Base.GetEndPoints(instance, out start, out end);
    public override void GetEndTangents(T instance, out Vector3d start, out Vector3d end) => Base.GetEndTangents(instance, out start, out end);
    public override BoundingBox BoundingBox(T instance) => Base.BoundingBox(instance);

    public override Point3d EvaluatePosition(T instance, double parameter) => Base.EvaluatePosition(instance, parameter);
    public override Vector3d EvaluateTangent(T instance, double parameter, CurveEvaluationSide side) => Base.EvaluateTangent(instance, parameter, side);
    public override Vector3d EvaluateCurvature(T instance, double parameter, CurveEvaluationSide side) => Base.EvaluateCurvature(instance, parameter, side);
    public override Plane EvaluatePerpendicular(T instance, double parameter, CurveEvaluationSide side) => Base.EvaluatePerpendicular(instance, parameter, side);
    public override Vector3d[] EvaluateDerivatives(T instance, double parameter, CurveEvaluationSide side, int count) => Base.EvaluateDerivatives(instance, parameter, side, count);

    public override double GetLength(T instance) => Base.GetLength(instance);
    /// <summary>
    /// The base's bool result and out value are both passed through; on false, the out value is
    /// whatever the base assigned.
    /// </summary>
    public override bool LengthToParameter(T instance, double length, out double parameter) => Base.LengthToParameter(instance, length, out parameter);
    public override bool ParameterToLength(T instance, double parameter, out double length) => Base.ParameterToLength(instance, parameter, out length);
  }
}
