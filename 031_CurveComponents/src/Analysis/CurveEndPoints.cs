using GrasshopperIO;

using Grasshopper2.UI;
using Grasshopper2.Types;
using Grasshopper2.Components;

namespace CurveComponents.Analysis
{
    /// <summary>
    /// Type definition for the CurveEndPoints Grasshopper2 component.
    /// </summary>
    [IoId("00000000-D709-4236-83CD-7D5AF8DAFBF3")]
    [Author("SamuelK")]
    public sealed class CurveEndPoints : Component
    {
        /// <summary>
        /// Create a <see cref="CurveEndPoints"/> component to find the terminal points of a curve.
        /// </summary>
        public CurveEndPoints()
          : base(new Nomen("Curve End Points", "Find the terminal points of a curve.",
                           "Curve", "Analysis", 0))
        {
        }

        /// <summary>
        /// Constructor used by IoC to instantiate this component from a <see cref="IReader"/> deserialization constructor.
        /// </summary>
        public CurveEndPoints(IReader reader) : base(reader) { }

        #region IO ------------------------------------------------------------
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("Curve", "Cr", "Curve to examine.")
                .Set(new Rhino.Geometry.Line(0, 0, 0, 0, 0, 1));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Start Point", "Pa", "Curve start point.");
            outputs.AddPoint("End Point", "Pb", "Curve end point.");
        }

        /// <summary>
        /// The end points come straight from the curve assistant, with no direction check, so a
        /// reversed curve swaps them.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            // Collect inputs
            access.GetItemWithCurveAssistant(0, out var curve, out var assistant);

            // Evaluate points
            assistant.GetEndPoints(curve, out var start, out var end);

            // Output results
            access.SetItem(0, start);
            // Start and end go to outputs 0 and 1, in the same order as AddOutputs.
            access.SetItem(1, end);
        }
        #endregion
    }
}
