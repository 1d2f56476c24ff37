/*
 * Provides the surface operations for Rhino Surface values by delegating to RhinoCommon. Every
 * evaluation first resolves a SurfaceLocus to (u,v) through ResolveToParameter and returns an
 * Unset value or false when that fails, so an unresolvable locus never reaches Rhino's evaluators.
 * FindClosestParameter gives an intrinsic (u,v) locus, or Unset when Rhino reports no closest
 * point. Planarity, slicing and flipping go through Rhino's plane fitting, brep intersection and
 * reversal routines, and FlipDirection works on a duplicate.
 */
using System.Linq;
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Parsing;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;

namespace Grasshopper2.Types.Assistants
{
    public sealed class SurfaceSurfaceAssistant : SurfaceAssistant<Surface>
    {
        public override BoundingBox BoundingBox(Surface instance)
            => instance.GetBoundingBox(true);

        /// <summary>
        /// Closure is reported as Rhino's IsSolid, not as closure in either single direction.
        /// </summary>
        public override bool IsClosed(Surface instance)
            => instance.IsSolid;

        public override bool IsPlanar(Surface instance, double tolerance)
            => instance.IsPlanar(tolerance);

        public override void IsPlanar(Surface instance, out Rhino.Geometry.Plane plane, out double deviation)
        {
            // When no plane is found, deviation becomes infinite, so any comparison against a
            // tolerance fails.
            if(!instance.TryGetPlane(out plane, 1000))
            {
                deviation = double.PositiveInfinity;
                return;
            }

            deviation = PlaneDeviation(instance, plane);
        }

        /// <summary>
        /// Out-of-plane spread of a geometry, from its bounding box aligned with the plane.
        /// </summary>
        internal static double PlaneDeviation(GeometryBase geometry, Rhino.Geometry.Plane plane)
        {
            // The box is measured in the plane's own frame, so Z gives distances above and below
            // the plane. For example, Min.Z -0.2 and Max.Z 0.5 give a deviation of 0.5.
            var bounds = geometry.GetBoundingBox(plane);
            return Math.Max(Math.Abs(bounds.Min.Z), Math.Abs(bounds.Max.Z));
        }

        public override Brep ConvertToBrep(Surface instance)
            => instance.ToBrep();

        public override SurfaceLocus FindClosestParameter(Surface instance, Point3d point)
        {
            // If Rhino finds no closest point, the result is Unset instead of a locus.
            if(!instance.ClosestPoint(point, out double u, out double v)) return SurfaceLocus.Unset;
            return SurfaceLocus.FromIntrinsic(new Point2d(u, v));
        }

        public override Point3d EvaluatePosition(Surface instance, SurfaceLocus locus)
        {
            // If the locus cannot be resolved on this surface, the result is Point3d.Unset.
            if(locus.ResolveToParameter(instance, out double u, out double v))
                return instance.PointAt(u, v);
            return Point3d.Unset;
        }

        public override Vector3d EvaluateNormal(Surface instance, SurfaceLocus locus)
        {
            if(locus.ResolveToParameter(instance, out double u, out double v))
                return instance.NormalAt(u, v);
            return Vector3d.Unset;
        }

        public override Rhino.Geometry.Plane EvaluateTangent(Surface instance, SurfaceLocus locus)
        {
            // Both resolving and frame evaluation must succeed; otherwise the result is an unset
            // plane.
            if(locus.ResolveToParameter(instance, out double u, out double v) &&
               instance.FrameAt(u, v, out var plane))
                return plane;

            return Rhino.Geometry.Plane.Unset;
        }

        public override bool EvaluateUV(Surface instance, SurfaceLocus locus, out Vector3d u, out Vector3d v)
        {
            if(locus.ResolveToParameter(instance, out double argU, out double argV))
            {
                instance.EvaluateUvDirections(new Point2d(argU, argV), out u, out v);
                return true;
            }
            u = Vector3d.Unset;
            v = Vector3d.Unset;
            return false;
        }

        public override bool EvaluateCurvature(Surface instance, SurfaceLocus locus, out SurfaceCurvature curvature)
        {
            // On success the curvature comes straight from Rhino's CurvatureAt at the resolved
            // (u,v); on failure it is null with false.
            if(locus.ResolveToParameter(instance, out double u, out double v))
            {
                curvature = instance.CurvatureAt(u, v);
                return true;
            }
            curvature = null;
            return false;
        }

        /// <summary>
        /// A surface has no smaller parts, so it explodes into itself alone.
        /// </summary>
        public override object[] Explode(Surface instance)
            => new object[] { instance };

        public override object[] Slice(Surface instance, Rhino.Geometry.Plane plane, double tolerance)
        {
            // A quick bounding box test skips the brep conversion and intersection when the plane
            // misses the surface entirely.
            var bounds = instance.GetBoundingBox(false);
            if(!Intersection.PlaneBoundingBox(plane, bounds, out _)) return Array.Empty<object>();

            // The surface is turned into a brep so the brep–plane intersection can produce the
            // section curves.
            Intersection.BrepPlane(instance.ToBrep(), plane, tolerance, out Curve[] curves, out _);
            return curves;
        }

        public override object FlipDirection(Surface instance)
        {
            // A surface closed in both directions is not flipped, and null is returned.
            if(instance.IsClosed(0) && instance.IsClosed(1)) return null;

            // Reversing v changes the parameter interval; restore it
            // so the flip only changes orientation.
            instance = instance.Duplicate() as Surface;
            // The v domain is saved before reversing and set back afterwards. For example, a
            // domain of 0 to 10 ends at 0 to 10 again, with only the direction changed.
            var domain = instance.Domain(1);
            instance = instance.Reverse(1);
            instance.SetDomain(1, domain);
            return instance;
        }

    }
}
