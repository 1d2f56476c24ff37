/*
 * Extends a curve from its second end point to a given point with one arc that keeps the curve's
 * tangent there, so the joint is tangent continuous. When no arc can be built, Process falls back
 * to a straight line.
 */
using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace CurveComponents.Arcs
{
    [Author("Alex Marlow")]
    [IoId("00000000-8e03-435c-b41d-0e8f8feef8e1")]
    public sealed class ArcToPoint : Component
    {
        public ArcToPoint() : base(new Nomen("Arc To Point", "Continue a curve to a point, maintaining tangent continuity.", "Curve", "Conic", 30))
        {

        }


        public ArcToPoint(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Curve", "Cr", "Curve to continue.");
            inputs.AddPoint("Point", "Pt", "End point of arc.");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Arc", "Ar", "Tangent continuous arc from curve to point.");
        }

        protected override void Process(IDataAccess access)
        {
            // The input is added as generic, so end points and tangents are read through the
            // assistant returned here rather than from a typed curve.
            access.GetItemWithCurveAssistant(0, out object item, out var assistant);
            access.GetItem(1, out Point3d point);

            // Arc Continuing from one to the next
            {
                assistant.GetEndPoints(item, out Point3d cPoint, out Point3d fPoint);
                assistant.GetEndTangents(item, out Vector3d cTangent, out Vector3d fTangent);

                // endPoint is basically on the end of the pipe
                if (fPoint.DistanceTo(point) < 1e-64)
                {
                    access.SetItem(0, new Line(fPoint, point));
                    return;
                }

                // A tangent parallel or antiparallel to the chord leaves the arc undefined, so a
                // line is output instead; IsParallelTo returns nonzero for both directions.
                if (fTangent.IsParallelTo(point - fPoint, 1E-12) != 0)
                {
                    access.SetItem(0, new Line(fPoint, point));
                    return;
                }

                access.SetItem(0, new Arc(fPoint, fTangent, point));
            }
        }
    }
}
