/*
 * Removes polyline vertices that hardly change its shape and reports how many were dropped. The
 * work is done by ReduceSegments, called on a copy so the input polyline is not changed. AddInputs
 * builds a zigzag default polyline bouncing between two converging lines, giving the component a
 * visible test case.
 */
using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace CurveComponents.Polygons
{
    /// <summary>
    /// "Reduce Polyline" component.
    /// </summary>
    [IoId("00000000-350f-4999-a3df-04b42681180b")]
    [Author("ObleDor")]
    public sealed class ReducePolyline : Component
    {
        public ReducePolyline()
          : base(new Nomen("Reduce Polyline", "Remove vertices from a polyline which " +
            "do not significantly affect its shape.", "Curve", "Line", 50))
        { }

        public ReducePolyline(IReader reader)
          : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            var poly = new Polyline();
            // The two guide lines start at y 1 and y -1 and meet at (10,0,0), so the zigzag
            // between them narrows toward that point.
            var upper = new Line(0, 1, 0, 10, 0, 0);
            var lower = new Line(0, -1, 0, 10, 0, 0);

            // Casts a line at 45 degrees upward from p and returns where it crosses the upper
            // guide. It takes the parameter on the upper line and evaluates it back to a point.
            Point3d ToUpper(Point3d p)
            {
                var line = new Line(p, new Vector3d(1, 1, 0));
                Intersection.LineLine(upper, line, out double a, out double _);
                return upper.PointAt(a);
            }

            // The same as ToUpper, but the line runs at 45 degrees downward and is intersected
            // with the lower guide.
            Point3d ToLower(Point3d p)
            {
                var line = new Line(p, new Vector3d(1, -1, 0));
                Intersection.LineLine(lower, line, out double a, out double _);
                return lower.PointAt(a);
            }

            // Each pass adds one upper and one lower vertex. The 30 passes plus the closing end
            // point give 61 vertices, starting at (0,1,0) and ending at (10,0,0).
            var pt = upper.From;
            const int n = 30;
            for (int i = 0; i < n; i++)
            {
                poly.Add(pt);
                pt = ToLower(pt);

                poly.Add(pt);
                pt = ToUpper(pt);
            }
            poly.Add(upper.To);

            inputs.AddPolyline("Polyline", "Pl", "Polyline to reduce.", Access.Item).Set(poly);
            inputs.AddNumber("Tolerance", "Tl", "Reduction tolerance.",
                             new UiNumber(3, 0.1m, 0.0m, 1.0m), Access.Item);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPolyline("Polyline", "Pl", "Reduced polyline.", Access.Item);
            outputs.AddInteger("Reduction Count", "Rn", "Number of removed vertices.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Polyline poly);
            access.GetItem(1, out double tol);

            // The count returned by ReduceSegments is the number of vertices removed, which
            // becomes the second output.
            var redPoly = poly.Duplicate();
            int count = redPoly.ReduceSegments(tol);

            access.SetItem(0, redPoly);
            access.SetItem(1, count);
        }
    }
}
