using System;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;

namespace Grasshopper2.Types.Assistant
{
  /// <summary>
  /// Helper class for making a surface assistant based on another one - while altering the signatures with the same implementation.
  /// For example, we could have a base class V1.SurfaceType, and a child class V2.SurfaceType, where currently both should use the same
  /// assistant, and the two classes should be "the same" for Grasshopper.
  /// </summary>
  internal sealed class ReimplementedSurfaceAssistant<T, TBase> : SurfaceAssistant<T> where T : TBase
  {
    #region Constructors
    public ReimplementedSurfaceAssistant(SurfaceAssistant<TBase> baseAssistant) : base(baseAssistant)
    {
      // Also kept privately so the forwarding methods can call the typed surface members of the
      // base assistant.
      Base = baseAssistant ?? throw new ArgumentNullException("baseAssistant");
    }
    #endregion
    #region Properties
    SurfaceAssistant<TBase> Base { get; }
    #endregion

    #region Methods
    public override Brep ConvertToBrep(T instance) => Base.ConvertToBrep(instance);

    public override object[] Explode(T instance) => Base.Explode(instance);

    public override object[] ExplodeRecursive(T instance) => Base.ExplodeRecursive(instance);

    public override object[] Slice(T instance, Plane plane, double tolerance) => Base.Slice(instance, plane, tolerance);

    /// <summary>
    /// The flipped result comes from the base assistant and may be a TBase instance rather than a
    /// T.
    /// </summary>
    public override object FlipDirection(T instance) => Base.FlipDirection(instance);

    public override bool IsPlanar(T instance, double tolerance) => Base.IsPlanar(instance, tolerance);
    public override void IsPlanar(T instance, out Plane plane, out double deviation) => Base.IsPlanar(instance, out plane, out deviation);
    public override bool IsClosed(T instance) => Base.IsClosed(instance);

    public override SurfaceLocus FindClosestParameter(T instance, Point3d point) => Base.FindClosestParameter(instance, point);

    public override BoundingBox BoundingBox(T instance) => Base.BoundingBox(instance);
    public override Point3d EvaluatePosition(T instance, SurfaceLocus parameter) => Base.EvaluatePosition(instance, parameter);

    public override Plane EvaluateTangent(T instance, SurfaceLocus parameter) => Base.EvaluateTangent(instance, parameter);

    public override Vector3d EvaluateNormal(T instance, SurfaceLocus parameter) => Base.EvaluateNormal(instance, parameter);

    /// <summary>
    /// The return value and both out vectors are produced entirely by the base assistant.
    /// </summary>
    public override bool EvaluateUV(T instance, SurfaceLocus parameter, out Vector3d u, out Vector3d v) =>
      Base.EvaluateUV(instance, parameter, out u, out v);

    public override bool EvaluateCurvature(T instance, SurfaceLocus parameter, out SurfaceCurvature curvature) =>
      Base.EvaluateCurvature(instance, parameter, out curvature);
    #endregion
  }
}
