/*
 * Makes the circle inside a triangle. The circle lies in the plane through A, B and C and is
 * centred on the triangle's InCentre. Its radius is the value triangle.AB.DistanceTo returns for
 * that centre.
 */
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;

namespace CurveComponents.Circles
{
    [Author("ObleDor")]
    [IoId("00000000-f5e0-4d60-b6c1-06aa3de0b93d")]
    public sealed class InCircle : Grasshopper2.Components.Component
    {
        public InCircle() : base(new Nomen("Circle In Triangle", "Create a circle tangent to all the edges of a triangle.", "Curve", "Conic", 10, Rank.Normal, null))
        { }

        public InCircle(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddTriangle(nameof(Triangle), "Tr", "Triangle for in-circle.").Set(new Grasshopper2.Types.Shapes.Triangle(new Point3d(0, 0, 0), new Point3d(3, 0, 0), new Point3d(0, 2, 0)));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCircle("Circle", "Ci", "In-circle within a triangle.");
        }
        protected override void Process(IDataAccess access)
        {
            //Get the triangle.
            access.GetItem(0, out Grasshopper2.Types.Shapes.Triangle triangle);
            // The three-point Plane constructor fixes the orientation, and only the origin is then
            // replaced, so the circle stays in the triangle's plane while centred on InCentre.
            var plane = new Plane(triangle.A, triangle.B, triangle.C)
            {
                Origin = triangle.InCentre
            };
            access.SetItem(0, new Circle(plane, triangle.AB.DistanceTo(plane.Origin, false)));
        }
    }
}
