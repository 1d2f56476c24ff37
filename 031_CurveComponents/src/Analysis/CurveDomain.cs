/*
 * Reports a curve's parameter domain as an interval and, on two hidden outputs, as curve loci at
 * its start and end. The modular adders keep the regular output apart from the hidden ones. The
 * assistant supplies the domain, and an invalid domain stops the solve with an error.
 */
using GrasshopperIO;

using Grasshopper2.UI;
using Grasshopper2.Types;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Components;

namespace CurveComponents.Analysis
{
    /// <summary>
    /// Type definition for the CurveDomain Grasshopper2 component.
    /// </summary>
    [IoId("00000000-92D2-46F3-B9E1-B8F23594DD2E")]
    [Author("NoraL")]
    public sealed class CurveDomain : ModularComponent
    {
        /// <summary>
        /// Create a <see cref="CurveDomain"/> component to find the domain of an input curve.
        /// </summary>
        public CurveDomain()
          : base(new Nomen("Curve Domain", "Find the domain of a curve.",
                           "Curve", "Analysis", 5))
        {
        }

        /// <summary>
        /// Constructor used by IoC to instantiate this component from a <see cref="IReader"/> deserialization constructor.
        /// </summary>
        public CurveDomain(IReader reader) : base(reader) { }

        #region IO ------------------------------------------------------------

        protected override void AddInputs(ModularInputAdder inputs)
        {
            // The default input is a curve through four control points, stepping 5 along Y, then
            // X, then Z.
            var curve = Rhino.Geometry.Curve.CreateControlPointCurve(new[]
            {
                Rhino.Geometry.Point3d.Origin,
                new Rhino.Geometry.Point3d(0, 5, 0),
                new Rhino.Geometry.Point3d(5, 5, 0),
                new Rhino.Geometry.Point3d(5, 5, 5),
            });
            inputs.RegularAdder.AddCurve("Curve", "Cr", "Curve to examine.")
                .Set(curve);
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            outputs.RegularAdder.AddInterval("Domain", "Dm", "Domain of the curve");
            outputs.AddHiddenCurveLocus("Locus A", "La", "Locus parameter at the start of the curve.", "Locus", OpenColor.Red5);
            outputs.AddHiddenCurveLocus("Locus B", "Lb", "Locus parameter at the end of the curve.", "Locus", OpenColor.Orange5);
            // Indices 1 and 2 are the two hidden locus outputs in the order they were added, so
            // reordering the adds changes which output gets which icon value.
            outputs[1].CustomValues.Set("__icon", "LocusStart");
            outputs[2].CustomValues.Set("__icon", "LocusEnd");
        }

        protected override void Process(IDataAccess access)
        {
            // Collect inputs
            access.GetItemWithCurveAssistant(0, out var curve, out var assistant);

            // Get the domain
            var domain = assistant.GetDomain(curve);
            // On an invalid domain nothing is output, including the interval.
            if (!domain.IsValid)
            {
                access.AddError("Domain evaluation failed.", $"Unable to find the domain of the curve.");
                return;
            }

            // Output results
            access.SetItem(0, domain);
            // T0 and T1 become the start and end loci; for a domain of 0 to 3 they are parameters
            // 0 and 3.
            access.SetItem(1, CurveLocus.FromParameter(domain.T0));
            access.SetItem(2, CurveLocus.FromParameter(domain.T1));
        }
        #endregion
    }
}
