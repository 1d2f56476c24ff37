/*
 * Adapts Tube values to the generic surface operations of SurfaceAssistant, mostly by handing each
 * request to the tube's own evaluation methods. Every locus-based evaluator first resolves the
 * SurfaceLocus into the tube's two parameters with ResolveToParameter and then queries the tube at
 * that (u, v). Slicing and flipping go through the tube's Brep conversion instead. Exploding
 * revolves each profile segment about the tube axis. Planarity is judged from the height alone.
 */
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Assistants
{
    /// <summary>
    /// A surface assistant for handling Tube type data.
    /// </summary>
    public sealed class TubeSurfaceAssistant : SurfaceAssistant<Tube>
    {
        public override BoundingBox BoundingBox(Tube instance) => instance.BoundingBox;

        public override Brep ConvertToBrep(Tube instance) => instance.ToBrep();

        public override SurfaceLocus FindClosestParameter(Tube instance, Point3d point)
        {
            instance.ClosestParameters(point, out double u, out double v);
            return SurfaceLocus.FromIntrinsic(new Point2d(u, v));
        }

        public override Vector3d EvaluateNormal(Tube instance, SurfaceLocus locus)
        {
            locus.ResolveToParameter(instance, out double u, out double v);
            return instance.NormalAt(u, v);
        }

        public override Point3d EvaluatePosition(Tube instance, SurfaceLocus locus)
        {
            locus.ResolveToParameter(instance, out double u, out double v);
            return instance.PointAt(u, v);
        }
        
        public override Plane EvaluateTangent(Tube instance, SurfaceLocus locus)
        {
            locus.ResolveToParameter(instance, out double u, out double v);
            return instance.TangentAt(u, v);
        }

        public override bool EvaluateUV(Tube instance, SurfaceLocus locus, out Vector3d u, out Vector3d v)
        {
            // The first resolved parameter is used as a rotation angle about the plane normal, and
            // the second is passed on to PointAt together with it.
            locus.ResolveToParameter(instance, out double a, out double r);
            Point3d p = instance.PointAt(a, r);
            var profile = instance.Profile;
            // The profile is turned by the same angle, so its tangent at the point nearest p gives
            // the radial direction at this locus.
            profile.Transform(Transform.Rotation(a, instance.Plane.Normal, instance.Plane.Origin));
            v = profile.TangentAt(profile.ClosestParameter(p)); // radial
            // The angular direction is the plane's Y axis rotated by the angle about the normal,
            // so it is independent of the radial parameter.
            u = instance.Plane.YAxis;
            u.Rotate(a, instance.Plane.Normal); // angular
            return true;
        }

        public override object[] Explode(Tube instance)
        {
            // Shells come back whole as a single item.
            if (instance.IsShell)
                return new object[] { instance };
            // The axis runs from the plane origin one unit along the plane's Z axis. Each profile
            // segment is revolved about it into its own RevSurface, so the result has exactly
            // SegmentCount entries.
            var axis = new Line(instance.Plane.Origin, instance.Plane.PointAt(0.0, 0.0, 1.0));
            var profile = instance.Profile;
            var results = new object[profile.SegmentCount];
            for (int i = 0; i < results.Length; i++)
                results[i] = RevSurface.Create(profile.SegmentAt(i), axis);
            return results;
        }

        public override object[] Slice(Tube instance, Plane plane, double tolerance)
        {
            // Only the intersection curves are returned; any isolated intersection points are
            // discarded.
            Intersection.BrepPlane(instance.ToBrep(), plane, tolerance, out Curve[] curves, out Point3d[] _);
            return curves;
        }

        public override object FlipDirection(Tube instance)
        {
            // Non-shell tubes give null. Shells are flipped as a Brep, so a successful result is a
            // Brep and not a Tube.
            if (!instance.IsShell)
                return null;
            var brep = instance.ToBrep();
            brep.Flip();
            return brep;
        }

        /// <summary>
        /// A tube counts as closed exactly when it is not a shell.
        /// </summary>
        public override bool IsClosed(Tube instance) => !instance.IsShell;

        public override bool IsPlanar(Tube instance, double tolerance) => instance.Height <= tolerance;

        public override void IsPlanar(Tube instance, out Plane plane, out double deviation)
        {
            // The reported plane is the tube plane moved up to mid-height, and the deviation is
            // half the height. For a height of 4, the plane shifts by 2 along its normal and the
            // deviation is 2.
            plane = instance.Plane;
            plane.Translate(plane.Normal * instance.Height / 2.0);
            deviation = instance.Height / 2.0;
        }

        public override bool EvaluateCurvature(Tube instance, SurfaceLocus parameter, out SurfaceCurvature curvature)
        {
            parameter.ResolveToParameter(instance, out double u, out double v);
            curvature = instance.CurvatureAt(u, v);
            return true;
        }
    }
}
