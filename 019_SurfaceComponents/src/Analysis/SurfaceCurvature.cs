/*
 * Evaluates Gaussian and mean curvature at one locus on a surface. Process takes the surface and
 * its assistant from input 0 and asks the assistant for curvature at the locus. On failure it adds
 * an error and leaves both outputs unset.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace SurfaceComponents.Analysis
{
    [IoId("00000000-1FF2-4D49-977B-0919B5D0375A")]
    [Author("AldaNix")]
    public sealed class SurfaceCurvature : Component
    {
        #region constructors

        public SurfaceCurvature() : base(
          new Nomen(
            name: "Surface Curvature",
            info: "Compute the Gaussian and Mean curvatures at a surface locus.",
            chapter: "Surface",
            section: "Analysis",
            slot: 3))
        { }
        public SurfaceCurvature(IReader reader) : base(reader) { }

        #endregion

        #region component methods

        protected override void AddInputs(InputAdder inputs)
        {
            var s = inputs.AddSurface("Surface", "Sf", "Surface to evaluate.");
            // The default surface is a 3×3 point grid with degree 2 in u and v. Some points are
            // lifted off z 0, so the surface bends.
            s.Set(NurbsSurface.CreateFromPoints(new[] { new Point3d(-5.0, -5.0, 0.0), new Point3d(0.0, -5.0, 0.0), new Point3d(5.0, -5.0, 0.0), new Point3d(-5.0, 0.0, 5.0), new Point3d(0.0, 0.0, 0.0), new Point3d(5.0, 0.0, 0.0), new Point3d(-5.0, 5.0, 10.0), new Point3d(0.0, 5.0, 5.0), new Point3d(5.0, 5.0, 0.0) }, 3, 3, 2, 2));
            var l = inputs.AddSurfaceLocus("Locus", "Lc", "Evaluation locus.");
            l.Set(SurfaceLocus.FromNormalised(new Point2d(0.5, 0.5)));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            var gaussian = outputs.AddNumber("Gaussian", "G", "Gaussian curvature.");
            var mean = outputs.AddNumber("Mean", "M", "Mean curvature.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItemWithSurfaceAssistant(0, out object? surface, out var sa);
            access.GetItem(1, out SurfaceLocus? locus);

            sa.EvaluatePosition(surface, locus);

            // The early return means the outputs are either both set or both left empty, never one
            // without the other.
            if (!sa.EvaluateCurvature(surface, locus, out var rhCurv))
            {
                access.AddError("Unsupported Surface", "The curvature could not be determined for this surface at this locus.");
                return;
            }

            // Gaussian curvature is the product of the two principal curvatures, and mean
            // curvature is their average. For curvatures 0.5 and 0.5, Gaussian is 0.25 and mean is
            // 0.5. For a saddle with 0.5 and -0.5, Gaussian is -0.25 and mean is 0.
            access.SetItem(0, rhCurv.Gaussian);
            access.SetItem(1, rhCurv.Mean);
        }

        #endregion
    }
}
