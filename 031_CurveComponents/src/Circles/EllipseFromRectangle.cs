/*
 * Inscribes an ellipse in a rectangle. The rectangle's plane is recentred on the rectangle's
 * centre, and half of each side length becomes a radius.
 */
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace CurveComponents.Circles
{
    [Author("ObleDor")]
    [IoId("00000000-6558-4911-82df-b79274e1a6a4")]
    public sealed class EllipseFromRectangle : Grasshopper2.Components.Component
    {
        public EllipseFromRectangle() : base(new Nomen("Ellipse From Rectangle", "Create an ellipse inside a bounding rectangle.", "Curve", "Conic", 55, Rank.Normal, "elB"))
        { }

        public EllipseFromRectangle(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddRectangle("Rectangle", "Rc", "Bounding rectangle.").Set(new Rectangle3d(Plane.WorldXY, new Interval(-2, 2), new Interval(-1, 1)));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Ellipse", "El", "Ellipse bounded by rectangle.");
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem<Rectangle3d>(0, out Rectangle3d rectangle);
            var plane = rectangle.Plane;
            // A Rectangle3d's intervals are measured from its plane origin, which need not be the
            // centre; moving the origin keeps the axes but centres the ellipse.
            plane.Origin = rectangle.Center;
            // Math.Abs covers a decreasing interval, whose Length is negative; the default -2..2
            // by -1..1 gives radii 2 and 1.
            var ellipse = new Ellipse(plane, Math.Abs(rectangle.X.Length) / 2, Math.Abs(rectangle.Y.Length) / 2);
            access.SetItem(0, ellipse.ToNurbsCurve());
        }
    }
}
