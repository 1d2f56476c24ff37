using System;
using Rhino.Geometry;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;

namespace SurfaceComponents.Tubes
{
    /// <summary>
    /// A component to construct a new tube from a circle and a point that is coincident with a true radius of the circle.
    /// </summary>
    [IoId("00000000-b13c-4091-bbae-1be29ea44175")]
    [Author("MarkT")]
    public sealed class TubeFromCircle : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TubeFromCircle"/> component.
        /// </summary>
        public TubeFromCircle() : base(new Nomen("Tube From Circle", "Create a tube from a circle and a coincident point.", "Surface", "Primitive", 41)) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="TubeFromCircle"/> component.
        /// </summary>
        /// <param name="reader">Reader.</param>
        public TubeFromCircle(GrasshopperIO.IReader reader) : base(reader) { }

        /// <summary>
        /// Input order fixes the indices read in Process: 0 is the base circle, 1 is the edge
        /// point.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCircle("Base Circle", "Ci", "Circle for base of tube.").Set(new Circle(Point3d.Origin, 1.0));
            inputs.AddPoint("Edge Point", "Pt", "Radius of tube at axis start.").Set(new Point3d(0.5, 0.0, 1.0));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTube("Tube", "Tb", "Tube defined by circle and point.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Circle ci);
            access.GetItem(1, out Point3d pt);

            // The tube height is the point's distance from the circle's plane, so a point lying in
            // that plane gives a zero height.
            double h = ci.Plane.DistanceTo(pt);

            // The point's in-plane coordinates measured from the circle centre give the top
            // radius. For example, the default point (0.5, 0, 1) over a unit circle at the origin
            // gives height 1.0 and radius 0.5.
            ci.Plane.ClosestParameter(pt, out double radiusX, out double radiusY);
            double rad = Math.Sqrt((radiusX * radiusX) + (radiusY * radiusY));

            // An infinite wall is passed here and in the other constructors below wherever no wall
            // thickness is supplied.
            access.SetItem(0, new Tube(ci.Plane, h, ci.Radius, rad, double.PositiveInfinity));
        }
    }
}
