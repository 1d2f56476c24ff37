/*
 * Finds a circle tangent to two curves near a hinted centre. Both inputs are turned into Rhino
 * curves through their curve assistants, and the hint is projected onto each curve to get a
 * starting parameter. RhinoCommon's TryFitCircleTT then solves from those parameters. Any failure
 * in conversion, projection or fitting stops with an error and leaves both outputs unset. On
 * success, the circle is output together with the distance from the hint to the found centre.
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
    [IoId("00000000-5ebb-4d78-8803-627471e52f87")]
    [Author("ObleDor")]
    public sealed class CircleTanTan : Component
    {
        /// <summary>
        /// Initializes a new instance of the CircleTanTan class.
        /// </summary>
        public CircleTanTan()
          : base(new Nomen("Circle Tan 2", "Create a circle tangent to two curves.", "Curve", "Conic", 10, Rank.Obscure))
        {
        }

        /// <summary>
        /// Reading constructor.
        /// </summary>
        public CircleTanTan(IReader reader) : base(reader) { }

        /// <summary>
        /// Registers all input parameters.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            // The default hint, the origin, lies 1 from this circle (nearest point (1,0,0)) and 1
            // from the line x = -1. A unit circle there therefore already touches both
            // constraints.
            Circle circle = new Circle(new Point3d(2.0, 0.0, 0.0), 1.0);
            Line line = new Line(new Point3d(-1.0, -2.0, 0.0), new Point3d(-1.0, 2.0, 0.0));

            inputs.AddCurve("First Curve", "Ca", "First tangent constraint curve.", Access.Item).Set(circle);
            inputs.AddCurve("Second Curve", "Cb", "Second tangent constraint curve.", Access.Item).Set(line);
            inputs.AddPoint("Centre", "Pt", "Centre point hint of circle.", Access.Item).Set(Point3d.Origin);
        }

        /// <summary>
        /// Registers all output parameters.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCircle("Circle", "Ci", "Circle tangent to both constraints.", Access.Item);
            outputs.AddNumber("Deviation", "Dv", "Deviation between found circle centre and hinted centre.", Access.Item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            // Curve inputs arrive as untyped objects, each paired with an assistant that turns
            // that object into a Rhino curve.
            _ = access.GetItemWithCurveAssistant(0, out object ca, out ICurveAssistant ia);
            _ = access.GetItemWithCurveAssistant(1, out object cb, out ICurveAssistant ib);
            _ = access.GetItem(2, out Point3d centre);

            Curve c0 = ia.ConvertToRhinoCurve(ca);
            if (c0 is null) { access.AddError("Invalid Curve", "The first curve is not compliant with the Rhino basic curve type."); return; }

            Curve c1 = ib.ConvertToRhinoCurve(cb);
            if (c1 is null) { access.AddError("Invalid Curve", "The second curve is not compliant with the Rhino basic curve type."); return; }

            // The closest-point parameters act as first guesses for where the circle touches each
            // curve. Moving the hint can therefore select a different tangent solution.
            if (!c0.ClosestPoint(centre, out double t0)) { access.AddError("Invalid Curve", "The centre point could not be projected onto the first curve."); return; }
            if (!c1.ClosestPoint(centre, out double t1)) { access.AddError("Invalid Curve", "The centre point could not be projected onto the second curve."); return; }
            Circle result = Circle.TryFitCircleTT(c0, c1, t0, t1);           

            // A failed fit comes back as an invalid circle, so IsValid is the test for failure.
            if (!result.IsValid)
            {
                access.AddError("Invalid Setup", "No tangent circle could be found for these input curves.");
                return;
            }

            access.SetItem(0, result);
            access.SetItem(1, centre.DistanceTo(result.Center));
        }
    }
}
