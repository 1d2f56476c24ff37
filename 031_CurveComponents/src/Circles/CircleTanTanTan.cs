/*
 * Finds a circle tangent to three curves. Each input is turned into a Rhino curve through its
 * curve assistant, and a centre estimate is projected onto all three curves to seed tangent
 * parameters for RhinoCommon's TryFitCircleTTT. The estimate is the user's hint when one is given,
 * otherwise the centre of the curves' combined bounding box. Failures in conversion, projection or
 * fitting stop processing with an error and leave the outputs unset. On success, the circle and
 * the distance from the estimate to its centre are output.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Rhino.Geometry;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Types.Assistant;

namespace CurveComponents.Circles
{
    /// <summary>
    /// This class describes a component.
    /// An instance of this class will be created for every component on the sketch surface.
    /// </summary>
    [IoId("00000000-b57f-4934-af9d-5817edce706c")]
    [Author("ObleDor")]
    public sealed class CircleTanTanTan : Component
    {
        /// <summary>
        /// Initializes a new instance of the CircleTanTanTan class.
        /// </summary>
        public CircleTanTanTan()
          : base(new Nomen("Circle Tan 3", "Create a circle tangent to three curves.", "Curve", "Conic", 10, Rank.Obscure))
        {
        }

        /// <summary>
        /// Reading constructor.
        /// </summary>
        public CircleTanTanTan(IReader reader) : base(reader) { }

        /// <summary>
        /// Registers all input parameters.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            // With no hint, the combined box of these defaults spans x from -2 to 3 and y from -2
            // to 2, so the estimate becomes (0.5, 0, 0).
            Circle circle = new Circle(new Point3d(2.0, 0.0, 0.0), 1.0);
            Line line0 = new Line(new Point3d(-1.0, -2.0, 0.0), new Point3d(-1.0, 2.0, 0.0));
            Line line1 = new Line(new Point3d(-2.0, -1.0, 0.0), new Point3d(2.0, -1.0, 0.0));

            inputs.AddCurve("First Curve", "Ca", "First tangent constraint curve.", Access.Item).Set(circle);
            inputs.AddCurve("Second Curve", "Cb", "Second tangent constraint curve.", Access.Item).Set(line0);
            inputs.AddCurve("Third Curve", "Cc", "Third tangent constraint curve.", Access.Item).Set(line1);
            inputs.AddPoint("Centre", "Pt", "Optional centre point hint of circle.", Access.Item, Requirement.MayBeMissing);
        }

        /// <summary>
        /// Registers all output parameters.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCircle("Circle", "Ci", "Circle tangent to all constraints.", Access.Item);
            outputs.AddNumber("Deviation", "Dv", "Deviation between found circle centre and hinted centre.", Access.Item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            _ = access.GetItemWithCurveAssistant(0, out object ca, out ICurveAssistant ia);
            _ = access.GetItemWithCurveAssistant(1, out object cb, out ICurveAssistant ib);
            _ = access.GetItemWithCurveAssistant(2, out object cc, out ICurveAssistant ic);
            // Unlike the other reads, this return value is kept, because it tells whether the
            // optional hint was supplied.
            bool hintCentre = access.GetItem(3, out Point3d centre);

            Curve c0 = ia.ConvertToRhinoCurve(ca);
            if (c0 is null) { access.AddError("Invalid Curve", "The first curve is not compliant with the Rhino basic curve type."); return; }

            Curve c1 = ib.ConvertToRhinoCurve(cb);
            if (c1 is null) { access.AddError("Invalid Curve", "The second curve is not compliant with the Rhino basic curve type."); return; }

            Curve c2 = ic.ConvertToRhinoCurve(cc);
            if (c2 is null) { access.AddError("Invalid Curve", "The third curve is not compliant with the Rhino basic curve type."); return; }

            if(!hintCentre)
            {
                // GetBoundingBox(true) asks for a tight box. The union of the three boxes gives an
                // estimate that depends on all three curves at once.
                BoundingBox bb = c0.GetBoundingBox(true);
                bb.Union(c1.GetBoundingBox(true));
                bb.Union(c2.GetBoundingBox(true));
                centre = bb.Center;
            }

            // Each closest-point parameter is a starting guess for that curve's tangent point, so
            // the estimate steers which of several tangent circles the fit finds.
            if (!c0.ClosestPoint(centre, out double t0)) { access.AddError("Invalid Curve", "The centre point could not be projected onto the first curve."); return; }
            if (!c1.ClosestPoint(centre, out double t1)) { access.AddError("Invalid Curve", "The centre point could not be projected onto the second curve."); return; }
            if (!c2.ClosestPoint(centre, out double t2)) { access.AddError("Invalid Curve", "The centre point could not be projected onto the third curve."); return; }
            Circle result = Circle.TryFitCircleTTT(c0, c1, c2, t0, t1, t2);

            // A failed fit comes back as an invalid circle, so IsValid is the only failure test.
            if (!result.IsValid)
            {
                access.AddError("Invalid Setup", "No tangent circle could be found for these input curves.");
                return;
            }

            access.SetItem(0, result);
            // Without a hint, this distance is measured from the bounding-box centre rather than
            // from a user point.
            access.SetItem(1, centre.DistanceTo(result.Center));
        }
    }
}
