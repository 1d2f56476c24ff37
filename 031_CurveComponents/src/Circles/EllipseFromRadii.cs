/*
 * Makes an ellipse from a plane and two radius fields. Both fields are sampled only at the plane's
 * origin, so a varying field yields one radius per plane instead of varying along the curve.
 */
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Types.Fields;

namespace CurveComponents.Circles
{
    [Author("ObleDor")]
    [IoId("00000000-13ee-463e-b333-6637209dd2d6")]
    public sealed class EllipseFromRadii : Grasshopper2.Components.Component
    {
        public EllipseFromRadii() : base(new Nomen("Ellipse From Radii", "Create an ellipse out of a plane and two radii.", "Curve", "Conic", 55, Rank.Normal, "elA"))
        { }

        public EllipseFromRadii(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPlane(nameof(Plane), "Pl", "Plane for ellipse centre and orientation.").Set(Plane.WorldXY);
            inputs.AddField("X Radius", "Rx", "Ellipse radius in plane x-axis direction.", new UiNumber(2, 2m, 0.1m, 100m));
            inputs.AddField("Y Radius", "Ry", "Ellipse radius in plane y-axis direction.", new UiNumber(2, 1m, 0.1m, 100m));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Ellipse", "El", "Ellipse defined by origin, orientation and two radii.");
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem<Plane>(0, out Plane plane);
            access.GetItem<Field>(1, out Field fieldX);
            access.GetItem<Field>(2, out Field fieldY);
            // rX lies along the plane's x-axis and rY along its y-axis, matching the order in
            // which Ellipse(plane, radius1, radius2) takes them.
            double rX = fieldX.ScalarAt(plane.Origin);
            double rY = fieldY.ScalarAt(plane.Origin);
            var ellipse = new Ellipse(plane, rX, rY);
            // The curve output needs a Curve, so the Ellipse struct is converted to a NURBS curve.
            access.SetItem(0, ellipse.ToNurbsCurve());
        }
    }
}
