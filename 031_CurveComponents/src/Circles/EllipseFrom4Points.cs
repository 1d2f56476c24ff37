/*
 * Fits an ellipse from a centre and three points it must pass through, handing the solve to
 * EllipseFitting.FromCentre3Points and converting the result to a NURBS curve for the curve
 * output. A failed fit becomes a component error and leaves the output unset, whether the ellipse
 * fails IsValid or the fit throws.
 */
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using static Grasshopper2.Maths;
using System;

namespace CurveComponents.Circles
{
    [Author("ObleDor")]
    [IoId("00000000-aa92-41d0-84b2-8ba0312be6d9")]
    public sealed class EllipseFrom4Points : Grasshopper2.Components.Component
    {
        public EllipseFrom4Points() : base(new Nomen("Ellipse From 3Pt", "Create an ellipse out of a centre point and three coincident points.", "Curve", "Conic", 55, Rank.Important, "elK"))
        { }

        public EllipseFrom4Points(IReader reader) : base(reader)
        { }
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Centre", "Ct", "Ellipse centre point.").Set(Point3d.Origin);
            inputs.AddPoint("First Coincident", "P1", "First point coincident with ellipse.").Set(new Point3d(1, 0, 0));
            inputs.AddPoint("Second Coincident", "P2", "Second point coincident with ellipse.").Set(new Point3d(0.5, 1.5, 0));
            inputs.AddPoint("Third Coincident", "P3", "Third point coincident with ellipse.").Set(new Point3d(-0.5, -0.25, 0));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Ellipse", "El", "Ellipse coincident with three points.");
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem<Point3d>(0, out Point3d centre);
            access.GetItem<Point3d>(1, out Point3d first);
            access.GetItem<Point3d>(2, out Point3d second);
            access.GetItem<Point3d>(3, out Point3d third);
            // The fit may throw, and catching here turns its message into an error for this
            // iteration instead of letting the exception leave Process.
            try
            {
                Ellipse ellipse = EllipseFitting.FromCentre3Points(centre, first, second, third);
                // An ellipse returned without an exception is still checked with IsValid, and a
                // failing one gets an error instead of a curve.
                if (ellipse.IsValid)
                {
                    // The output was declared with AddCurve, so the Ellipse struct is converted
                    // with ToNurbsCurve.
                    access.SetItem(0, ellipse.ToNurbsCurve());
                }
                else
                {
                    access.AddError("Invalid Input", "The given points do not allow for an ellipse solution.");
                }
            }
            catch (Exception e)
            {
                access.AddError("Invalid Input", e.Message);
            }
        }
    }
}
