/*
 * Outputs the start and end tangents of a curve, each anchored at the matching end point so the
 * vectors are drawn where they apply. The assistant supplies both the end points and the tangents.
 * The end points serve only as display metadata and are not output.
 */
using GrasshopperIO;

using Grasshopper2.UI;
using Grasshopper2.Data.Meta;
using Grasshopper2.Types;
using Grasshopper2.Components;
using Grasshopper2.Extensions;

namespace CurveComponents.Analysis
{
    /// <summary>
    /// Type definition for the CurveEndTangents Grasshopper2 component.
    /// </summary>
    [IoId("00000000-6190-4DFC-B6DF-449FEC9C312B")]
    [Author("SamuelK")]
    public sealed class CurveEndTangents : Component
    {
        /// <summary>
        /// Create a <see cref="CurveEndTangents"/> component to find the terminal tangents of a curve.
        /// </summary>
        public CurveEndTangents()
          : base(new Nomen("Curve End Tangents", "Find the terminal tangents of a curve.",
                           "Curve", "Analysis", 0))
        {
        }

        /// <summary>
        /// Constructor used by IoC to instantiate this component from a <see cref="IReader"/> deserialization constructor.
        /// </summary>
        public CurveEndTangents(IReader reader) : base(reader) { }

        #region IO ------------------------------------------------------------

        protected override void AddInputs(InputAdder inputs)
        {
            // The default input is an arc through three points, rising to 0.5 at its middle.
            inputs.AddCurve("Curve", "Cr", "Curve to examine.")
                .Set(new Rhino.Geometry.Arc(
                    new Rhino.Geometry.Point3d(0, 0, 0),
                    new Rhino.Geometry.Point3d(1, 0.5f, 0),
                    new Rhino.Geometry.Point3d(2, 0, 0)));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddVector("Start Tangent", "Ta", "Curve start tangent.");
            outputs.AddVector("End Tangent", "Tb", "Curve end tangent.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItemWithCurveAssistant(0, out var curve, out var assistant);
            // Tail and head give the anchor positions; below, start is paired with tail and end
            // with head.
            assistant.GetEndPoints(curve, out var tail, out var head);
            assistant.GetEndTangents(curve, out var start, out var end);
            // Two separate metadata objects are needed because each vector has its own anchor.
            var meta1 = MetaData.Empty.Add(StandardNames.Display.Anchor, tail);
            var meta2 = MetaData.Empty.Add(StandardNames.Display.Anchor, head);
            access.SetItem(0, start, meta1);
            access.SetItem(1, end, meta2);
        }

        #endregion
    }
}
