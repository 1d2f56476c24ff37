/*
 * Builds the circle through the three points of a Triangle input. Process reads the triangle and
 * passes triangle.A, triangle.B and triangle.C to RhinoCommon's three-point Circle constructor,
 * then sets the single circle output.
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
    [IoId("00000000-ae72-4f60-b2c0-ab92fec33e87")]
    public sealed class Circumcircle : Grasshopper2.Components.Component
    {
        public Circumcircle() : base(new Nomen("Circle Around Triangle", "Create the circumcircle of a triangle.", "Curve", "Conic", 10, Rank.Normal, null))
        { }

        public Circumcircle(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            // The default points (0,0,0), (1,0,0) and (0,2,0) make a right angle at the origin, so
            // the circle through them is centred on (0.5,1,0) with a radius of about 1.118.
            inputs.AddTriangle(nameof(Triangle), "Tr", "Triangle for circumcircle.").Set(new Grasshopper2.Types.Shapes.Triangle(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 2, 0)));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCircle("Circle", "Ci", "Circle coincident with all triangle corners.");
        }
        protected override void Process(IDataAccess access)
        {
            //Get the triangle.
            access.GetItem<Grasshopper2.Types.Shapes.Triangle>(0, out Grasshopper2.Types.Shapes.Triangle triangle);
            
            //Set the data for the output.
            access.SetItem(0, new Circle(triangle.A, triangle.B, triangle.C));
        }
    }
}
