using System;

using GrasshopperIO;

using Grasshopper2.UI;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Types;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Parameters;
using Grasshopper2.Components;

namespace CurveComponents.Analysis
{
    /// <summary>
    /// Type definition for the CurveCurvature Grasshopper2 component.
    /// </summary>
    [IoId("00000000-5148-4896-BBAF-29B99262CBE8")]
    [Author("SamuelK")]
    public sealed class CurveCurvature : Component
    {
        /// <summary>
        /// Create a <see cref="CurveCurvature"/> component to compute the curvature magnitude and plane at a given curve locus.
        /// </summary>
        public CurveCurvature()
          : base(new Nomen("Curve Curvature", "Compute the curvature magnitude and plane at a given curve locus.",
                           "Curve", "Analysis", 1))
        {
        }

        /// <summary>
        /// Constructor used by IoC to instantiate this component from a <see cref="IReader"/> deserialization constructor.
        /// </summary>
        public CurveCurvature(IReader reader) : base(reader) { }

        #region IO ------------------------------------------------------------

        /// <summary>
        /// The default quarter-turn locus on a unit circle gives a curve that can be evaluated at
        /// once.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("Curve", "Cr", "Curve to evaluate.")
                .Set(new Rhino.Geometry.Circle(Rhino.Geometry.Plane.WorldXY, 1.0));
            inputs.AddCurveLocus("Locus", "Lc", "Locus at which the curve is evaluated.")
                .Set(CurveLocus.FromParameter(Math.PI * 0.25));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPlane("Plane", "Pl", "Curve plane at locus.");
            outputs.AddVector("Curvature", "Cr", "Curvature vector at locus.");
        }

        protected override void Process(IDataAccess access)
        {
            // Collect inputs
            access.GetItemWithCurveAssistant(0, out var curve, out var assistant);
            // A locus may be stored in a form other than a parameter, so it is resolved against
            // this curve before use.
            access.GetItem(1, out CurveLocus locus);

            // Check curve locus
            if (!locus.ResolveToParameter(curve, assistant, out var parameter))
            {
                access.AddError("Invalid curve locus.", "Curve locus can not be resolved.");
                return;
            }

            // Evaluate curvature plane
            var location = assistant.EvaluatePosition(curve, parameter);
            var tangent = assistant.EvaluateTangent(curve, parameter, Rhino.Geometry.CurveEvaluationSide.Default);
            var curvature = assistant.EvaluateCurvature(curve, parameter, Rhino.Geometry.CurveEvaluationSide.Default);
            // The plane passes through the curve point and is spanned by the tangent and curvature
            // vectors, which makes it the osculating plane there.
            var plane = new Rhino.Geometry.Plane(location, tangent, curvature);

            // Output results
            access.SetItem(0, plane);
            // The curvature vector is anchored at the evaluated point so it is drawn from the
            // curve.
            access.SetItem(1, curvature, MetaData.Empty.Add(StandardNames.Display.Anchor, location));
        }
        #endregion
    }
}
