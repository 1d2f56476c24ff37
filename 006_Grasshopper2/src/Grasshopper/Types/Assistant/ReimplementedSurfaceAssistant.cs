/*
 * Lets a surface assistant written for a base type TBase serve a derived type T by overriding each
 * abstract SurfaceAssistant<T> operation with a direct call into the wrapped base assistant.
 * Thanks to the T : TBase constraint, T instances reach the base without a cast. Every result, out
 * value and failure value comes back exactly as the base returns it, and the only state is the
 * base reference.
 */
using System;

using Rhino.Geometry;

using Grasshopper.Types.Shapes;

namespace Grasshopper.Types.Assistant {

  internal sealed class ReimplementedSurfaceAssistant<T, TBase>
  : SurfaceAssistant<T>
  where T : TBase {

    /// <summary>
    /// The base constructor gets the assistant before the null check runs. A null argument throws
    /// ArgumentNullException, so Base is set on every instance that gets created.
    /// </summary>
    public ReimplementedSurfaceAssistant(SurfaceAssistant<TBase> baseAssistant) : base(baseAssistant) {
      Base = baseAssistant ?? throw new ArgumentNullException(nameof(baseAssistant));
    }
    private SurfaceAssistant<TBase> Base { get; }

    public override Brep? ConvertToBrep(T instance) => Base.ConvertToBrep(instance);

    public override object[] Explode(T instance) => Base.Explode(instance);
    public override object[] ExplodeRecursive(T instance) => Base.ExplodeRecursive(instance);

    public override object[] Slice(T instance, Plane plane, double tolerance) => Base.Slice(instance, plane, tolerance);

    public override object? FlipDirection(T instance) => Base.FlipDirection(instance);

    public override bool IsPlanar(T instance, double tolerance) => Base.IsPlanar(instance, tolerance);
    public override void IsPlanar(T instance, out Plane plane, out double deviation) => Base.IsPlanar(instance, out plane, out deviation);

    public override bool IsClosed(T instance) => Base.IsClosed(instance);

    /// <summary>
    /// SurfaceLocus values returned here come from the base and are fed back to the same base by
    /// the Evaluate methods below, so they stay in one parameter space.
    /// </summary>
    public override SurfaceLocus FindClosestParameter(T instance, Point3d point) => Base.FindClosestParameter(instance, point);

    public override BoundingBox BoundingBox(T instance) => Base.BoundingBox(instance);

    public override Point3d EvaluatePosition(T instance, SurfaceLocus parameter) => Base.EvaluatePosition(instance, parameter);
    public override Plane EvaluateTangent(T instance, SurfaceLocus parameter) => Base.EvaluateTangent(instance, parameter);
    public override Vector3d EvaluateNormal(T instance, SurfaceLocus parameter) => Base.EvaluateNormal(instance, parameter);
    public override bool EvaluateUV(T instance, SurfaceLocus parameter, out Vector3d u, out Vector3d v) => Base.EvaluateUV(instance, parameter, out u, out v);

  }
}
