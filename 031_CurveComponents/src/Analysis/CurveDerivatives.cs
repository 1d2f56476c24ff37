/*
 * Evaluates a curve at one locus and outputs that point plus a twig of derivative vectors, each
 * anchored at the point for display. Process resolves the locus to a parameter through the curve's
 * assistant, and the same assistant supplies both the position and the derivatives.
 */
using System;

using GrasshopperIO;

using Grasshopper2.UI;
using Grasshopper2.Data.Meta;
using Grasshopper2.Types;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Parameters;
using Grasshopper2.Components;
using Grasshopper2.Extensions;

namespace CurveComponents.Analysis
{
    /// <summary>
    /// Type definition for the CurveDerivatives Grasshopper2 component.
    /// </summary>
    [IoId("00000000-5B91-4D1B-AF61-80B562E2D8FA")]
    [Author("SamuelK")]
    public sealed class CurveDerivatives : Component
    {
        /// <summary>
        /// Create a <see cref="CurveDerivatives"/> component to evaluate the first few derivatives at a curve locus.
        /// </summary>
        public CurveDerivatives()
          : base(new Nomen("Curve Derivatives", "Evaluate the first few derivatives at a curve locus.",
                           "Curve", "Analysis", 1))
        {
        }

        /// <summary>
        /// Constructor used by IoC to instantiate this component from a <see cref="IReader"/> deserialization constructor.
        /// </summary>
        public CurveDerivatives(IReader reader) : base(reader) { }

        #region IO ------------------------------------------------------------
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("Curve", "Cr", "Curve to evaluate.")
                .Set(new Rhino.Geometry.Circle(Rhino.Geometry.Plane.WorldXY, 1.0));
            inputs.AddCurveLocus("Locus", "Lc", "Locus at which the curve is evaluated.")
                .Set(CurveLocus.FromParameter(Math.PI * 0.25));
            // The count goes straight into EvaluateDerivatives; Process applies no further bound
            // of its own.
            inputs.AddInteger("Count", "N", "Number of derivatives to evaluate.", new UiInteger(4, 1, 6));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Point", "Pt", "Location of curve at chosen locus.");
            outputs.AddVector("Derivatives", "Dx", "Derivative vectors at chosen locus.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            // Collect inputs
            access.GetItemWithCurveAssistant(0, out var curve, out var assistant);
            access.GetItem(1, out CurveLocus locus);
            access.GetItem(2, out int derivativeCount);

            // Check curve locus
            if (!locus.ResolveToParameter(curve, assistant, out var parameter))
            {
                access.AddError("Invalid curve locus.", "Curve locus can not be resolved.");
                return;
            }

            // Evaluate derivatives
            var evalPoint = assistant.EvaluatePosition(curve, parameter);
            var derivs = assistant.EvaluateDerivatives(curve, parameter, Rhino.Geometry.CurveEvaluationSide.Default, derivativeCount);
            // Builds derivs.Length copies of one metadata entry anchored at evalPoint, so every
            // vector is drawn from the same curve point. Sizing from the result rather than the
            // requested count keeps vectors and metadata the same length.
            var metas = MetaData.Empty.Add(StandardNames.Display.Anchor, evalPoint).Create(derivs.Length);

            // Output results
            access.SetItem(0, evalPoint);
            // Vectors and metadata are paired by index.
            access.SetTwig(1, derivs, metas);
        }
        #endregion
    }
}
