/*
 * Builds a rectangle from an edge and a width-to-height ratio. Both ends of the edge are projected
 * onto the base plane, and the projected edge becomes the rectangle's width. The height is that
 * width divided by the ratio and runs perpendicular to the edge inside the plane. A new plane is
 * placed at the projected start with its X axis along the edge, and the rectangle is built on it.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino;
using Rhino.Geometry;

namespace CurveComponents.Polygons
{
    /// <summary>
    /// "Rectangle From Ratio" component.
    /// </summary>
    [IoId("00000000-ffde-4446-8b8c-57f133038ce9")]
    [Author("ObleDor")]
    public sealed class RectangleFromRatio : Component
    {
        public RectangleFromRatio()
          : base(new Nomen("Rectangle From Ratio", "Create a rectangle out of an edge " +
            "and a width to height ratio.", "Curve", "Polygon"))
        { }

        public RectangleFromRatio(IReader reader)
          : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            var points = inputs.AddPlane("Base Plane", "Pl", "Rectangle base plane.",
                                         Access.Item).Set(Plane.WorldXY);

            var edge = inputs.AddLine("Edge", "Ed", "Rectangle edge for width.",
                                      Access.Item).Set(new Line(0, 0, 0, 1, 0, 0));

            var tol = inputs.AddNumber("Ratio", "Rt", "Width to height ratio.",
                                       new UiNumber(2, 1.6180339887499m, 0.1m, 10.0m), Access.Item);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddRectangle("Rectangle", "Rc", "Rectangle with specified width to " +
              "height ratio.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane plane);
            access.GetItem(1, out Line edge);
            access.GetItem(2, out double ratio);

            // Project edge to plane, verify boundaries are separated
            var from = plane.ClosestPoint(edge.From);
            var to = plane.ClosestPoint(edge.To);
            // Coincident projected ends would give a zero-length X, leaving no direction for the
            // width or the perpendicular.
            access.VerifyNonCoincident(from, to, "edge start", "edge end");

            // Determine plane dimensions
            var X = to - from;
            // Crossing the plane normal with X gives a vector that lies in the base plane at right
            // angles to the edge, on its left side when viewed from the normal.
            var Y = Vector3d.CrossProduct(plane.ZAxis, X);
            Y.Unitize();
            // Worked case: an edge of length 10 with ratio 2 gives a Y of length 5, so the
            // rectangle is 10 by 5.
            Y *= X.Length / ratio;
            // The rectangle size comes from the two vector lengths passed below, not from the
            // plane's axes, so the plane only sets position and orientation.
            plane = new Plane(from, X, Y);

            // Output rectangle
            access.SetItem(0, new Rectangle3d(plane, X.Length, Y.Length));
        }
    }
}
