/*
 * Builds the sphere that fills the gap between two spheres along the line joining their centres.
 * Process reads both spheres and rejects coincident centres. It then takes the surface point of
 * each sphere that faces the other, and returns the sphere that has the segment between those two
 * points as its diameter.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace SurfaceComponents.Spheres
{
    /// <summary>
    /// Create a sphere tucked in between two other spheres.
    /// </summary>
    [IoId("00000000-21c9-4c2a-a382-6aa581035add"), Author("ObleDor")]
    public sealed class SphereBetween : Component
    {
        public SphereBetween()
        : base(
            new Nomen(
                "Sphere Between",
                "Create a sphere tucked in between two other spheres.",
                "Surface", "Primitive",
                21, Rank.Important)) { }

        public SphereBetween(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddSphere("First Sphere", "S1", "First tangent sphere.").Set(
                new Sphere(Point3d.Origin, 1.0));
            inputs.AddSphere("Second Sphere", "S2", "Second tangent sphere.").Set(
                new Sphere(new Point3d(3, 3, 0), 1.0));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSphere("Sphere", "Sp", "Sphere tucked in between the input spheres.");
        }

        protected override void Process(IDataAccess access)
        {
            // Inputs.
            access.GetItem(0, out Sphere s1);
            access.GetItem(1, out Sphere s2);

            // Protection.
            access.VerifyNonCoincident(
                s1.Center, s2.Center,
                "first centre", "second centre");

            // Construction.
            Vector3d mid = s2.Center - s1.Center;
            // A zero vector cannot be unitized, which is why coincident centres are rejected
            // before this step.
            mid.Unitize();
            // Step out from the first centre by its radius toward the second sphere.
            Point3d proj1 = s1.Center + mid * s1.Radius;
            // Step back from the second centre by its radius toward the first sphere.
            Point3d proj2 = s2.Center - mid * s2.Radius;

            // With the default inputs the centre distance is about 4.243, proj1 is (0.707, 0.707,
            // 0) and proj2 is (2.293, 2.293, 0). That gives a centre of (1.5, 1.5, 0).
            Point3d c = 0.5 * proj1 + 0.5 * proj2;
            // With the defaults the radius is half of (4.243 - 1 - 1), about 1.121.
            double r = 0.5 * proj1.DistanceTo(proj2);

            access.SetItem(0, new Sphere(c, r));
        }
    }
}
