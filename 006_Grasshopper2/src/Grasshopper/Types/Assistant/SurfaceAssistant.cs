/*
 * Provides a base for surface assistants that serve one type T. Each untyped ISurfaceAssistant
 * member casts its object argument to T and calls the matching strongly typed abstract or virtual
 * method, which subclasses implement. The constructors record T and, when another assistant is
 * supplied, mark this one as a reimplementation of it.
 */
using System;
using Grasshopper.Types.Shapes;
using Rhino.Geometry;

namespace Grasshopper.Types.Assistant
{
  /// <summary>
  /// Implements <see cref="ISurfaceAssistant"/> for type T by routing
  /// all untyped calls to strongly typed abstract methods.
  /// </summary>
  public abstract class SurfaceAssistant<T> : ISurfaceAssistant
  {
    /// <summary>
    /// Creates an <see cref="SurfaceAssistant{T}"/> object representing type T.
    /// </summary>
    protected SurfaceAssistant() : this(null)
    {
    }

    /// <summary>
    /// Creates an <see cref="SurfaceAssistant{T}"/> object representing type T.
    /// </summary>
    internal SurfaceAssistant(ISurfaceAssistant baseAssistant)
    {
      Type = typeof(T);

      // A null base, as passed by the protected constructor, leaves IsReimplementation false and
      // ReimplementationBase null; any other value sets both.
      IsReimplementation = baseAssistant != null;
      ReimplementationBase = baseAssistant;
    }

    #region ISurfaceAssistant
    public Type Type { get; }
    public bool IsReimplementation { get; }
    public ISurfaceAssistant ReimplementationBase { get; }

    public abstract BoundingBox BoundingBox(T instance);
    public abstract Brep ConvertToBrep(T instance);
    public abstract Vector3d EvaluateNormal(T instance, SurfaceLocus parameter);
    public abstract Point3d EvaluatePosition(T instance, SurfaceLocus parameter);
    public abstract Plane EvaluateTangent(T instance, SurfaceLocus parameter);
    public abstract bool EvaluateUV(T instance, SurfaceLocus parameter, out Vector3d u, out Vector3d v);
    public abstract object[] Explode(T instance);
    public abstract object[] Slice(T instance, Plane plane, double tolerance);
    public abstract SurfaceLocus FindClosestParameter(T instance, Point3d point);
    public abstract object FlipDirection(T instance);
    public abstract bool IsClosed(T instance);
    public abstract bool IsPlanar(T instance, double tolerance);
    /// <summary>
    /// This overload reports a plane and a deviation through out parameters, rather than testing
    /// against a tolerance like the overload above.
    /// </summary>
    public abstract void IsPlanar(T instance, out Plane plane, out double deviation);

    /// <summary>
    /// Each (T)instance cast throws InvalidCastException when the object is not a T. A null object
    /// throws NullReferenceException when T is a value type; when T is a reference type, null
    /// reaches the typed method as null.
    /// </summary>
    BoundingBox ISurfaceAssistant.BoundingBox(object instance) => BoundingBox((T)instance);
    Brep ISurfaceAssistant.ConvertToBrep(object instance) => ConvertToBrep((T)instance);
    Vector3d ISurfaceAssistant.EvaluateNormal(object instance, SurfaceLocus parameter) => EvaluateNormal((T)instance, parameter);
    Point3d ISurfaceAssistant.EvaluatePosition(object instance, SurfaceLocus parameter) => EvaluatePosition((T)instance, parameter);
    Plane ISurfaceAssistant.EvaluateTangent(object instance, SurfaceLocus parameter) => EvaluateTangent((T)instance, parameter);
    bool ISurfaceAssistant.EvaluateUV(object instance, SurfaceLocus parameter, out Vector3d u, out Vector3d v) => EvaluateUV((T)instance, parameter, out u, out v);
    object[] ISurfaceAssistant.Explode(object instance) => Explode((T)instance);
    object[] ISurfaceAssistant.ExplodeRecursive(object instance) => ExplodeRecursive((T)instance);
    /// <summary>
    /// Defaults to the single-level Explode result; subclasses can override it to explode parts
    /// further.
    /// </summary>
    public virtual object[] ExplodeRecursive(T instance) => Explode(instance);

    object[] ISurfaceAssistant.Slice(object instance, Plane plane, double tolerance) => Slice((T)instance, plane, tolerance);
    SurfaceLocus ISurfaceAssistant.FindClosestParameter(object instance, Point3d point) => FindClosestParameter((T)instance, point);
    object ISurfaceAssistant.FlipDirection(object instance) => FlipDirection((T)instance);
    bool ISurfaceAssistant.IsClosed(object instance) => IsClosed((T)instance);
    bool ISurfaceAssistant.IsPlanar(object instance, double tolerance) => IsPlanar((T)instance, tolerance);
    void ISurfaceAssistant.IsPlanar(object instance, out Plane plane, out double deviation) => IsPlanar((T)instance, out plane, out deviation);
    #endregion
  }
}
