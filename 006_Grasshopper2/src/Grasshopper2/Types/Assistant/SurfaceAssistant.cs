/*
 * Base class for surface assistants tied to one type T. The explicit non-generic ISurfaceAssistant
 * members cast their object argument to T and dispatch to abstract typed members, which subclasses
 * implement. A cast to T throws InvalidCastException for an object of another type. Type,
 * IsReimplementation and ReimplementationBase are set once by the constructor, and
 * ExplodeRecursive falls back to Explode unless overridden.
 */
using System;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;

namespace Grasshopper2.Types.Assistant
{
    /// <summary>
    /// More featureful <see cref="ISurfaceAssistant"/>.
    /// </summary>
    /// <typeparam name="T">Type of object the assistant is meant to be for.</typeparam>
    public abstract class SurfaceAssistant<T> : ISurfaceAssistant
    {
        /// <inheritdoc/>
        public Type Type { get; }

        /// <inheritdoc/>
        public bool IsReimplementation { get; }

        /// <inheritdoc/>
        public ISurfaceAssistant ReimplementationBase { get; }

        #region Explicit ISurfaceAssistant Implementation

        /// <summary>
        /// Each explicit member is a direct cast-and-dispatch; passing a null object casts to null
        /// for reference types and then reaches the typed member unchecked.
        /// </summary>
        BoundingBox ISurfaceAssistant.BoundingBox(object instance) => this.BoundingBox((T)instance);
        Brep ISurfaceAssistant.ConvertToBrep(object instance) => this.ConvertToBrep((T)instance);
        Vector3d ISurfaceAssistant.EvaluateNormal(object instance, SurfaceLocus parameter) => this.EvaluateNormal((T)instance, parameter);
        /// <summary>
        /// Same dispatch as its neighbours; the missing `this.` changes nothing, since it still
        /// calls the abstract typed EvaluatePosition.
        /// </summary>
        Point3d ISurfaceAssistant.EvaluatePosition(object instance, SurfaceLocus parameter) => EvaluatePosition((T)instance, parameter);
        Plane ISurfaceAssistant.EvaluateTangent(object instance, SurfaceLocus parameter) => this.EvaluateTangent((T)instance, parameter);

        /// <summary>
        /// The out vectors are filled by the typed override; the bool it returns is passed on
        /// unchanged.
        /// </summary>
        bool ISurfaceAssistant.EvaluateUV(object instance, SurfaceLocus parameter, out Vector3d u, out Vector3d v)
        {
            return this.EvaluateUV((T)instance, parameter, out u, out v);
        }

        bool ISurfaceAssistant.EvaluateCurvature(object instance, SurfaceLocus parameter, out SurfaceCurvature curvature)
        {
            return this.EvaluateCurvature((T)instance, parameter, out curvature);
        }

        /// <summary>
        /// Explode and ExplodeRecursive are separate entries: the recursive one reaches the virtual
        /// typed ExplodeRecursive, which by default returns the same one-level result as Explode.
        /// </summary>
        object[] ISurfaceAssistant.Explode(object instance) => this.Explode((T)instance);
        object[] ISurfaceAssistant.ExplodeRecursive(object instance) => this.ExplodeRecursive((T)instance);

        /// <inheritdoc/>
        public virtual object[] ExplodeRecursive(T instance) => this.Explode(instance);

        object[] ISurfaceAssistant.Slice(object instance, Plane plane, double tolerance) => this.Slice((T)instance, plane, tolerance);
        SurfaceLocus ISurfaceAssistant.FindClosestParameter(object instance, Point3d point) => this.FindClosestParameter((T)instance, point);
        object ISurfaceAssistant.FlipDirection(object instance) => this.FlipDirection((T)instance);
        bool ISurfaceAssistant.IsClosed(object instance) => this.IsClosed((T)instance);
        bool ISurfaceAssistant.IsPlanar(object instance, double tolerance) => this.IsPlanar((T)instance, tolerance);
        /// <summary>
        /// Second IsPlanar overload, which reports the fitted plane and its deviation instead of
        /// testing against a tolerance; both overloads dispatch to separate abstract members.
        /// </summary>
        void ISurfaceAssistant.IsPlanar(object instance, out Plane plane, out double deviation) => this.IsPlanar((T)instance, out plane, out deviation);

        #endregion

        #region ISurfaceAssistant<T> Implementation

        /// <inheritdoc/>
        public abstract BoundingBox BoundingBox(T instance);

        /// <inheritdoc/>
        public abstract Brep ConvertToBrep(T instance);

        /// <inheritdoc/>
        public abstract Vector3d EvaluateNormal(T instance, SurfaceLocus parameter);

        /// <inheritdoc/>
        public abstract Point3d EvaluatePosition(T instance, SurfaceLocus parameter);

        /// <inheritdoc/>
        public abstract Plane EvaluateTangent(T instance, SurfaceLocus parameter);

        /// <inheritdoc/>
        public abstract bool EvaluateUV(T instance, SurfaceLocus parameter, out Vector3d u, out Vector3d v);

        /// <inheritdoc/>
        public abstract bool EvaluateCurvature(T instance, SurfaceLocus parameter, out SurfaceCurvature curvature);

        /// <inheritdoc/>
        public abstract object[] Explode(T instance);

        /// <inheritdoc/>
        public abstract object[] Slice(T instance, Plane plane, double tolerance);

        /// <inheritdoc/>
        public abstract SurfaceLocus FindClosestParameter(T instance, Point3d point);

        /// <inheritdoc/>
        public abstract object FlipDirection(T instance);

        /// <inheritdoc/>
        public abstract bool IsClosed(T instance);

        /// <inheritdoc/>
        public abstract bool IsPlanar(T instance, double tolerance);

        /// <inheritdoc/>
        public abstract void IsPlanar(T instance, out Plane plane, out double deviation);

        #endregion

        #region Protected Constructors

        /// <inheritdoc/>
        protected SurfaceAssistant()
            : this(baseAssistant: null)
        {
        }

        /// <summary>
        /// Internal, so subclasses outside the assembly reach only the protected parameterless
        /// constructor, which passes null and leaves IsReimplementation false.
        /// </summary>
        internal SurfaceAssistant(ISurfaceAssistant baseAssistant)
        {
            this.Type = typeof(T);
            // IsReimplementation is derived from the argument rather than set separately, so it is
            // true exactly when ReimplementationBase is non-null.
            this.IsReimplementation = baseAssistant is not null;
            this.ReimplementationBase = baseAssistant;
        }

        #endregion
    }
}
