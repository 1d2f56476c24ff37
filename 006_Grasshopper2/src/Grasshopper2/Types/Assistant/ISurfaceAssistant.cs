/*
 * An untyped service for surface-like values. It converts them to a Brep, slices, explodes and
 * flips them, finds closest loci and evaluates position, normal, tangent plane, UV derivatives and
 * curvature at a SurfaceLocus.
 */
namespace Grasshopper2.Types.Assistant
{
  using System;
  using Rhino.Geometry;
  using Grasshopper2.Types.Shapes;

  public interface ISurfaceAssistant
  {
    Type Type { get; }
    bool IsReimplementation { get; }
    ISurfaceAssistant ReimplementationBase { get; }

    Brep ConvertToBrep(object instance);
    BoundingBox BoundingBox(object instance);

    object[] Slice(object instance, Plane plane, double tolerance);
    object[] Explode(object instance);
    object[] ExplodeRecursive(object instance);

    SurfaceLocus FindClosestParameter(object instance, Point3d point);
    object FlipDirection(object instance);

    /// <summary>
    /// The evaluation members take a SurfaceLocus instead of raw u and v values. EvaluateUV and
    /// EvaluateCurvature return a bool for success and pass their results through out parameters.
    /// </summary>
    Point3d EvaluatePosition(object instance, SurfaceLocus parameter);
    Vector3d EvaluateNormal(object instance, SurfaceLocus parameter);
    Plane EvaluateTangent(object instance, SurfaceLocus parameter);
    bool EvaluateUV(object instance, SurfaceLocus parameter, out Vector3d u, out Vector3d v);
    bool EvaluateCurvature(object instance, SurfaceLocus parameter, out SurfaceCurvature curvature);

    bool IsPlanar(object instance, double tolerance);
    void IsPlanar(object instance, out Plane plane, out double deviation);
    bool IsClosed(object instance);
  }
}
