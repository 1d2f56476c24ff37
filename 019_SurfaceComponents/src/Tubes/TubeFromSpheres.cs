/*
 * Fits a tube to two spheres by reducing them to coplanar great circles, finding two tangent lines
 * between those circles, and running the tube axis between the midpoints of the matching ends of
 * the tangent lines. The result is a solid tube with an infinite wall, whose end radii are the
 * distances from the axis ends to the outer tangent line.
 */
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
    /// A component to create a tube based upon the inner and outer tangent lines between two spheres.
    /// </summary>
    [IoId("00000000-aaa7-4d71-a5b8-5c724e43ce90")]
    [Author("MarkT")]
    public sealed class TubeFromSpheres : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TubeFromSpheres"/> component.
        /// </summary>
        public TubeFromSpheres() : base(new Nomen("Tube From Spheres", "Create a tube tangent to two spheres.", "Surface", "Primitive", 41)) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="TubeFromSpheres"/> component.
        /// </summary>
        /// <param name="reader">Reader.</param>
        public TubeFromSpheres(GrasshopperIO.IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddSphere("First Sphere",  "Sa", "First sphere for tube tangency.").Set(new Sphere(Point3d.Origin, 1.0));
            inputs.AddSphere("Second Sphere", "Sb", "Second sphere for tube tangency.").Set(new Sphere(new Point3d(3.0, 0.0, 0.0), 0.5));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTube("Tube", "Tb", "Tube tangent to both spheres.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Sphere sa);
            access.GetItem(1, out Sphere sb);

            // One sphere lies wholly inside the other when the centre distance is below the radius
            // difference; e.g. radii 1 and 0.5 with centres 0.2 apart fail, while the defaults, 3
            // apart, pass.
            if (sa.Center.DistanceTo(sb.Center) < Math.Abs(sa.Radius - sb.Radius))
            {
                access.AddError("Invalid sphere inputs.", "Spheres may not be fully contained inside of each other.");
                return;
            }

            var along = sb.Center - sa.Center;

            // Both planes take the centre line as X axis and the same perpendicular as Y, so both
            // circles lie in one common plane for the tangent search.
            var base_a = new Plane(sa.Center, along, along.CreatePerpendicular());
            var base_b = new Plane(sb.Center, along, along.CreatePerpendicular());

            var ca = new Circle(base_a, sa.Radius);
            var cb = new Circle(base_b, sb.Radius);

            // The message from the tangent search is passed straight into the error.
            if (!ca.FindTangentsEx(cb, out Line outer, out Line inner, out string message))
            {
                access.AddError("Unresolvable tangents.", message);
                return;
            }

            var axis_from = 0.5 * outer.From + 0.5 * inner.From;
            var axis_to   = 0.5 * outer.To   + 0.5 * inner.To;

            // The plane normal points from the first centre toward the second, and the height is
            // measured along that direction.
            var pl = new Plane(axis_from, along);

            double h  = axis_to .DistanceTo(axis_from);
            double r1 = axis_from.DistanceTo(outer.From); 
            double r2 = axis_to  .DistanceTo(outer.To);

            access.SetItem(0, new Tube(pl, h, r1, r2, double.PositiveInfinity));
        }
    }
}
