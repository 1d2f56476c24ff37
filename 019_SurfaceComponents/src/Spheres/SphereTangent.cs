/*
 * Finds the sphere that touches a plane and passes through a point. It projects the point onto the
 * plane, puts the centre halfway between the point and its projection, and uses half their
 * distance as the radius. The input plane is moved to that centre so the sphere keeps the plane's
 * orientation.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Spheres
{
    [IoId("00000000-094e-4e9c-b495-447cb5b840d6")]
    [Author("ObleDor")]
    public sealed class SphereTangent : Component
    {
        public SphereTangent()
            : base(new Nomen("Sphere Tangent", "Create a sphere tangent to a plane and a point.", "Surface", "Primitive", 21, (Rank)10))
        {
        }

        public SphereTangent(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPlane("Tangent Plane", "Pl", "Plane tangent to sphere.").Set(Plane.WorldXY);
            inputs.AddPoint("Coincidence", "Pt", "Point coincident with sphere.").Set(new Point3d(0, 0, 2));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSphere("Sphere", "Sp", "Sphere tangent to plane and coincident with point.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem<Plane>(0, out Plane pl);
            access.GetItem<Point3d>(1, out Point3d pt);

            Point3d pp = pl.ClosestPoint(pt); // Project onto plane.
            // Example: with the world XY plane and the point (0,0,2), the projection is (0,0,0),
            // the centre is (0,0,1) and the radius is 1. The sphere touches the plane at the
            // projection and reaches the point at its opposite pole.
            Point3d cp = (0.5 * pt) + (0.5 * pp); // Halfway between point and projection.
            double rd = 0.5 * pt.DistanceTo(pp); // Sphere radius = half the distance between pt and proj.

            pl.Origin = cp; // Plane origin = halfway between point and projection.

            // A point lying on the plane gives a radius of zero.
            Sphere sph = new Sphere(pl, rd);
            access.SetItem(0, sph);
        }
    }
}
