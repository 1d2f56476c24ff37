/*
 * Finds the points of a curve that lie lowest and highest relative to a plane, measured along the
 * plane's normal, and outputs them as points and curve loci. Process converts the input to a Rhino
 * curve and takes candidate parameters from ExtremeParameters along the normal. It then scores
 * each candidate by its distance to the plane.
 */
using GrasshopperIO;

using Grasshopper2.UI;
using Grasshopper2.Types;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Parameters;
using Grasshopper2.Components;
using static Grasshopper2.Maths;

namespace CurveComponents.Analysis
{
    /// <summary>
    /// Type definition for the CurveExtremes Grasshopper2 component.
    /// </summary>
    [IoId("00000000-B904-4CE0-B0EB-51359976ABAA")]
    [Author("SamuelK")]
    public sealed class CurveExtremes : Component
    {
        /// <summary>
        /// Create a <see cref="CurveExtremes"/> component to find curve extremes.
        /// </summary>
        public CurveExtremes()
          : base(new Nomen("Curve Extremes", "Find the lowest and highest points on a curve.",
                           "Curve", "Analysis", 2))
        {
        }

        /// <summary>
        /// Constructor used by IoC to instantiate this component from a <see cref="IReader"/> deserialization constructor.
        /// </summary>
        public CurveExtremes(IReader reader) : base(reader) { }

        #region IO ------------------------------------------------------------

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("Curve", "Cr", "Curve to examine.")
                .Set(new Rhino.Geometry.Circle(Rhino.Geometry.Plane.WorldZX, 1));
            inputs.AddPlane("Plane", "Pl", "Plane to be used for low and high directions.")
                .Set(Rhino.Geometry.Plane.WorldXY);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Lowest Point", "Lp", "Lowest point on curve.");
            outputs.AddPoint("Highest Point", "Hp", "Highest point on curve.");
            outputs.AddCurveLocus("Lowest Locus", "Ll", "Locus of lowest point.");
            outputs.AddCurveLocus("Highest Locus", "Hl", "Locus of highest point.");
        }

        protected override void Process(IDataAccess access)
        {
            // Collect inputs
            access.GetItemWithCurveAssistant(0, out var curve, out var assistant);
            access.GetItem(1, out Rhino.Geometry.Plane plane);

            // Find extremes
            var rhinoCurve = assistant.ConvertToRhinoCurve(curve);
            // Inputs the assistant cannot convert to a Rhino curve end the solve with an error.
            if (rhinoCurve is null)
            {
                access.AddError("Unknown curve type.", $"Input data is not a known curve type.");
                return;
            }
            // The candidates are parameters only; each is evaluated again below to get its
            // position.
            var exts = rhinoCurve.ExtremeParameters(plane.Normal);
            // Each search keeps the candidate parameter with the smallest or largest distance,
            // which is read back through Instance.
            var min = new MinimumSearch<double>();
            var max = new MaximumSearch<double>();
            foreach (var t in exts)
            {
                // Plane.DistanceTo is signed, positive on the normal's side, so the lowest point
                // has the most negative distance. For the default unit circle in the ZX plane
                // against World XY, the candidates sit at z = -1 and z = 1, so the lowest point is
                // at z = -1 and the highest at z = 1.
                var dist = plane.DistanceTo(rhinoCurve.PointAt(t));
                min.Consider(dist, t);
            }
            foreach (var t in exts)
            {
                var dist = plane.DistanceTo(rhinoCurve.PointAt(t));
                max.Consider(dist, t);
            }

            // Output results
            access.SetItem(0, rhinoCurve.PointAt(min.Instance));
            access.SetItem(1, rhinoCurve.PointAt(max.Instance));
            access.SetItem(2, CurveLocus.FromParameter(min.Instance));
            access.SetItem(3, CurveLocus.FromParameter(max.Instance));
        }
        #endregion
    }
}
