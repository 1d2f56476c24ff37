/*
 * Evaluates a surface-like input at a locus and reports the point, the normal and a tangent frame
 * there. A surface assistant is fetched together with the raw input and does all the evaluation,
 * so any input that assistant handles can be used. Each output is checked on its own: an undefined
 * result adds an error for that output, and the others are still written.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Display;
using Rhino.Geometry;

// ─────────────────────────────────────────────────────────────
// Namespace holding the Grasshopper 2 components.
// ─────────────────────────────────────────────────────────────
namespace SurfaceComponents.Analysis {
    // ─────────────────────────────────────────────────────────────
    // EvaluateSurface: Compute the location and normal direction at a surface locus.
    // ─────────────────────────────────────────────────────────────
    [GrasshopperIO.IoId("00000000-1551-43e1-956b-532bbf00ab79")]
    [Grasshopper2.Author("ObleDor")]
    public sealed class EvaluateSurface : Component {
        public EvaluateSurface() : base(new Nomen("Evaluate Surface",
                                                  "Compute the location and normal direction at a surface locus.",
                                                  "Surface", "Analysis", 3, Rank.Obscure)) { }

        public EvaluateSurface(GrasshopperIO.IReader reader) : base(reader) { }

        // ---- inputs -------------------------------------------------------
        protected override void AddInputs(InputAdder inputs) {
            inputs.AddSurface("Surface", "Sf", "Surface to evaluate.").Set(SurfaceParameter.CreateStandardSurface(4.0, 6, 2));
            // The default locus is the normalised point (0.5, 0.5), the middle of the surface's
            // parameter domain.
            inputs.AddSurfaceLocus("Locus", "Lc", "Evaluation locus.").Set(SurfaceLocus.FromNormalised(new Point2d(0.5, 0.5)));
        }

        // ---- outputs ------------------------------------------------------
        protected override void AddOutputs(OutputAdder outputs) {
            outputs.AddPoint("Point", "Pt", "Point on surface at locus.");
            outputs.AddVector("Normal", "Nr", "Normal vector of surface at locus.");
            outputs.AddPlane("Frame", "F", "UV aligned frame of surace at locus.");
        }

        // ---- evaluation ---------------------------------------------------
        protected override void Process(IDataAccess access) {
            // The assistant returned here is always used together with this same surfaceObj in the
            // evaluations below.
            access.GetItemWithSurfaceAssistant(0, out object surfaceObj, out var surfaceAs);
            access.GetItem(1, out SurfaceLocus locus);

            Point3d pos = surfaceAs.EvaluatePosition(surfaceObj, locus);
            Vector3d nor = surfaceAs.EvaluateNormal(surfaceObj, locus);

            if (pos.IsValid) access.SetItem(0, pos);
            else access.AddError("Invalid Parameter", "Location is not defined at this locus.");

            if (nor.IsValid) {
                // When the point exists, the normal is wrapped with an anchor entry set to that
                // point so it can be drawn from the surface; otherwise it is passed on bare.
                if (pos.IsValid) access.SetPear(1, Garden.Pear(nor, MetaData.Empty.Add(StandardNames.Display.Anchor, pos)));
                else access.SetItem(1, nor);
            }
            else access.AddError("Invalid Parameter", "Tangent is not defined at this locus.");

            // The frame needs both a valid point and tangents. Plane takes the first tangent as
            // its x-axis and builds the rest from the second, so the frame's normal follows their
            // cross product.
            if (pos.IsValid && surfaceAs.EvaluateUV(surfaceObj, locus, out var xTangent, out var yTangent)) {
                var frame = new Plane(pos, xTangent, yTangent);
                access.SetItem(2, frame);
            }
            else access.AddError("Invalid Parameter", "UV frame is not defined at this locus.");
        }
    }
}
