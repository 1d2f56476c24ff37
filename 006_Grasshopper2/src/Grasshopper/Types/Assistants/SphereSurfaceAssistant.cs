/*
 * Exposes a Sphere as a surface by supplying closest-point, position, normal, tangent and
 * direction evaluation, slicing and planarity queries. Each evaluation first resolves the locus
 * into longitude u and latitude v radians on the sphere, then calls the matching Sphere method
 * with them.
 */
using Rhino;
using Rhino.Geometry;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Types.Shapes;
using Grasshopper.Types.Assistant;
using Prose;
using Rhino.Geometry.Intersect;

namespace Grasshopper.Types.Assistants
{
    public sealed class SphereSurfaceAssistant : SurfaceAssistant<Sphere>
    {
        public override BoundingBox BoundingBox(Sphere instance)
        {
            return instance.BoundingBox;
        }

        public override Brep ConvertToBrep(Sphere instance)
        {
            return instance.ToBrep();
        }

        public override SurfaceLocus FindClosestParameter(Sphere instance, Point3d point)
        {
            instance.ClosestParameter(point, out double u, out double v);
            return SurfaceLocus.FromParameter(new Point2d(u, v), -1);
        }

        public override Vector3d EvaluateNormal(Sphere instance, SurfaceLocus parameter)
        {
            parameter.ResolveToParameter(instance, out double u, out double v);

            return instance.NormalAt(u, v);
        }

        public override Point3d EvaluatePosition(Sphere instance, SurfaceLocus parameter)
        {
            parameter.ResolveToParameter(instance, out double u, out double v);

            return instance.PointAt(u, v);
        }

        public override Plane EvaluateTangent(Sphere instance, SurfaceLocus parameter)
        {
            parameter.ResolveToParameter(instance, out double u, out double v);

            // get the tangent of the circle at the corresponding v
            var v_circle = instance.LatitudeRadians(v);
            var v_tangent = v_circle.TangentAt(u);

            // evaluate tangent of surface uv axes
            var tangent = Plane.CreateFromFrame(instance.PointAt(u, v), v_tangent, instance.NormalAt(u, v));
            // Rebuilding the plane from the frame's x and z axes makes it lie on the sphere: x
            // follows the latitude circle and y runs along the meridian, perpendicular to both the
            // tangent and the surface normal.
            return new Plane(tangent.Origin, tangent.XAxis, tangent.ZAxis);
        }

        public override bool EvaluateUV(Sphere instance, SurfaceLocus parameter, out Vector3d u, out Vector3d v)
        {
            parameter.ResolveToParameter(instance, out double param_u, out double param_v);
            // With both parameters zero, u stays the equatorial y axis and v stays the equatorial
            // z axis; a nonzero latitude tilts v about y before the longitude turns both about z.
            var plane = instance.EquatorialPlane;
            u = plane.YAxis;
            v = plane.ZAxis;
            u.Rotate(param_u, plane.ZAxis); // u always rotates about the sphere's z
            v.Rotate(-param_v, plane.YAxis); // but v does not,
            v.Rotate(param_u, plane.ZAxis); // v depends on param_u.
            return true;
        }

        public override object[] Explode(Sphere instance)
        {
            return new object[] { instance };
        }

        public override object[] Slice(Sphere instance, Plane plane, double tolerance)
        {
            // A plane that misses the sphere or only touches it at a point does not count as a
            // slice and gives an empty array.
            if (Intersection.PlaneSphere(plane, instance, out Circle c) == PlaneSphereIntersection.Circle)
            {
                return new object[] { c };
            }
            else
            {
                return new object[] {  };
            }
        }

        public override object FlipDirection(Sphere instance)
        {
            return instance;
        }

        public override bool IsClosed(Sphere instance)
        {
            return true;
        }

        public override bool IsPlanar(Sphere instance, double tolerance)
        {
            // Only a degenerate sphere whose radius is no larger than the tolerance counts as
            // planar, e.g. radius 0.001 with tolerance 0.01.
            return instance.Radius <= tolerance;
        }

        public override void IsPlanar(Sphere instance, out Plane plane, out double deviation)
        {
            // The equatorial plane is reported as the fitting plane, and the radius, which is the
            // distance from that plane to either pole, is reported as the deviation.
            plane = instance.EquatorialPlane;
            deviation = instance.Radius;
        }
    }
}
