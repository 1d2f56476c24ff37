/*
 * Fairs one input curve to a distance tolerance and reports how far the faired result moved from
 * the original. The curve is converted to a Rhino curve, the two clamping choices are bounded, and
 * Curve.Fair is called once. The largest distance between the original and faired curves is then
 * measured. A failed conversion or a null fairing result stops with an error and no outputs.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Freeform
{
    /// <summary>Fairing Strategies.</summary>
    [IoId("00000000-e0d5-4d30-ae93-13ea0b27facb")]
    [Author("ObleDor")]
    // ReSharper disable once UnusedType.Global
    public sealed class FairCurve : Component
    {
        /// <summary>Initialises a new instance of this component.</summary>
        public FairCurve()
            : base(new Nomen("Fair Curve", "Fair a curve by removing high curvature areas while keeping the global shape as close to the original as possible.", "Curve", "Freeform", 30, Rank.Vital))
            { }

        /// <summary>Deserialisation constructor.</summary>
        /// <param name="reader">Deserialisation reader.</param>
        public FairCurve(IReader reader)
            : base(reader)
            { }

        /// <inheritdoc />
        protected override void AddInputs(InputAdder inputs)
        {
            // The default input is a degree-3 curve on six control points whose first and last
            // points coincide, so it starts and ends at the origin.
            var curve = Curve.CreateControlPointCurve(new[]
            {
                new Point3d(0,0,0),
                new Point3d(1,0,0),
                new Point3d(0.8,1,0),
                new Point3d(1,0.8,0),
                new Point3d(0,1,0),
                new Point3d(0,0,0)
            }, 3);

            inputs.AddCurve("Curve", "Cu", "Curve to rebuild.")
                .Set(curve);
            inputs.AddNumber("Fairing Tolerance", "Tf", "Fairing tolerance as a measure of absolute deviation.", new UiNumber(2, (decimal) 0.1, decimal.Zero, 10));
            // Both clamping enums are read back as integers in Process and passed to Curve.Fair as
            // its start and end clamp arguments.
            inputs.AddEnum<CurveContinuity>("Start Clamping", "C0", "Clamping constraint at the start of the curve.", CurveContinuity.Tangency);
            inputs.AddEnum<CurveContinuity>("End Clamping", "C1", "Clamping constraint at the end of the curve.", CurveContinuity.Tangency);
        }

        /// <inheritdoc />
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Curve", "Cr", "Rebuilt curve.");
            outputs.AddNumber("Deviation", "Dv", "Maximum deviation between the original and the rebuilt curve.");
        }

        /// <inheritdoc />
        protected override void Process(IDataAccess access)
        {
            access.GetItemWithCurveAssistant(0, out var curveData, out var curveAssistant);
            access.GetItem(1, out double tolerance);
            access.GetItem(2, out int rebuildStart);
            access.GetItem(3, out int rebuildEnd);
            var curve = curveAssistant.ConvertToRhinoCurve(curveData);
            if (curve is null)
            {
                access.AddError("Unknown curve type.", "Input curve could not be converted to a valid Rhino curve.");
                return;
            }

            // Both clamp integers are rectified into the 0 to 2 range before they reach Fair.
            access.RectifyDomain(ref rebuildStart, (0, 2), "Clamping");
            access.RectifyDomain(ref rebuildEnd, (0, 2), "Clamping");

            // The angle tolerance is fixed at one degree in radians (π/180, about 0.01745), and
            // the final argument runs a single fairing iteration.
            var fairing = curve.Fair(tolerance, Math.PI / 180.0, rebuildStart, rebuildEnd, 1);
            if (fairing is null)
            {
                access.AddError("Fairing failure.", "Fairing operation failed to produce a result.");
                return;
            }
            // Only the maximum distance, measured at 1e-6 tolerance, is kept. If the measurement
            // fails, the faired curve is still output, with NaN as its deviation.
            if (!Curve.GetDistancesBetweenCurves(curve, fairing, 1.0e-6, out var maxDist, out _, out _, out _, out _, out _))
            {
                maxDist = double.NaN;
            }
            
            access.SetItem(0, fairing);
            access.SetItem(1, maxDist);
        }
    }
}
