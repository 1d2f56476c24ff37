/*
 * Finds the point where a family of spheres, interpolated linearly from two given spheres, shrinks
 * to zero radius. Along the line through both centres, the radius at parameter t is r1 + t(r2 -
 * r1). Solving for zero gives t = -r1 / (r2 - r1), and the output is the line's point at that t.
 */
using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;


namespace VectorComponents.Points
{
    [Author("ObleDor"), IoId("00000000-5c75-4267-9a1a-93bd4943ce5b")]
    public sealed class VanishingPoint : Component
    {
        public VanishingPoint() : base(new Nomen("Vanishing Point", "Find the vanishing point of a linear dilation of spheres.", "Vector", "Point", 1)) { }
        public VanishingPoint(GrasshopperIO.IReader reader) : base(reader) { }
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddSphere("First Sphere", "A", "First sphere in dilation bundle.").Set(new Sphere(Point3d.Origin, 2.0));
            inputs.AddSphere("Second Sphere", "B", "Second sphere in dilation bundle.").Set(new Sphere(new Point3d(4, 0, 0), 1.0));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Point", "Pt", "Point at the vanishing location of dilation bundle.");
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Sphere firstSphere);
            access.GetItem(1, out Sphere secondSphere);
            double radius1 = firstSphere.Radius;
            double radius2 = secondSphere.Radius;
            // Equal radii make the denominator below zero, since the family never shrinks, so this
            // check rejects them before the division.
            access.VerifyNonEqual(radius1, radius2, "first radius", "second radius");
            var line = new Line(firstSphere.Center, secondSphere.Center);
            // Example with the defaults r1 = 2 and r2 = 1: fac = -2 / (1 - 2) = 2. The line from
            // (0,0,0) to (4,0,0) then gives the point (8,0,0), where the radius 2 + 2(-1) reaches
            // 0.
            double fac = -radius1 / (radius2 - radius1);
            access.SetItem(0, line.PointAt(fac));
        }
    }
}
