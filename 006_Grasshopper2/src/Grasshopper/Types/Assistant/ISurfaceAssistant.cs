/*
 * Declares the surface operations an assistant offers for its Type, with every instance passed as
 * a plain object: conversion to a Brep and bounding, slicing by a plane, exploding into parts,
 * finding and evaluating SurfaceLocus values for position, normal, tangent frame and UV vectors,
 * flipping direction, and planarity and closure checks.
 */
using System;

using Grasshopper.Types.Shapes;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;

namespace Grasshopper.Types.Assistant
{
    public interface ISurfaceAssistant
    {
        Type Type { get; }

        Boolean IsReimplementation { get; }
        ISurfaceAssistant ReimplementationBase { get; }
        Brep ConvertToBrep(object instance);
        BoundingBox BoundingBox(object instance);

        object[] Slice(object instance, Plane plane, double tolerance);
        object[] Explode(object instance);
        object[] ExplodeRecursive(object instance);
        SurfaceLocus FindClosestParameter(object instance, Point3d point);
        object FlipDirection(object instance);
        Point3d EvaluatePosition(object instance, SurfaceLocus parameter);
        Vector3d EvaluateNormal(object instance, SurfaceLocus parameter);
        Plane EvaluateTangent(object instance, SurfaceLocus parameter);
        /// <summary>
        /// The bool result should be checked before the u and v vectors are used.
        /// </summary>
        bool EvaluateUV(object instance, SurfaceLocus parameter, out Vector3d u, out Vector3d v);
        bool IsPlanar(object instance, double tolerance);
        /// <summary>
        /// Unlike the tolerance overload above, this one returns nothing and reports a plane and a
        /// deviation through out parameters.
        /// </summary>
        void IsPlanar(object instance, out Plane plane, out double deviation);
        bool IsClosed(object instance);
    }
}
