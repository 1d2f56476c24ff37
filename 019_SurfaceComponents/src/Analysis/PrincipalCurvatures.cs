/*
 * Evaluates the two principal curvatures and their directions at one locus on a surface. Process
 * asks the surface assistant returned with input 0 to evaluate curvature at the locus. If that
 * fails, it reports an error and sets no outputs. Otherwise the curvature values go to outputs 0
 * and 1 and the matching directions go to outputs 2 and 3, so result index 0 feeds outputs 0 and
 * 2, and index 1 feeds outputs 1 and 3.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

using static Grasshopper2.Data.Garden;

namespace SurfaceComponents.Analysis
{
    [IoId("00000000-94F7-4B4D-8615-BB44B2DB54E9")]
    [Author("AldaNix")]
    public sealed class PrincipalCurvatures : Component
    {
        #region constructors

        public PrincipalCurvatures() : base(
          new Nomen(
            name: "Principal Curvatures",
            info: "Compute the principal curvatures at a surface locus.",
            chapter: "Surface",
            section: "Analysis",
            slot: 3))
        { }
        public PrincipalCurvatures(IReader reader) : base(reader) { }

        #endregion

        #region component methods

        protected override void AddInputs(InputAdder inputs)
        {
            var s = inputs.AddSurface("Surface", "Sf", "Surface to evaluate.");
            // The default surface is a 3×3 point grid fitted with degree 2 in u and v. Several
            // points are lifted off z 0, so the surface is not flat.
            s.Set(NurbsSurface.CreateFromPoints(new[] { new Point3d(-5.0, -5.0, 0.0), new Point3d(0.0, -5.0, 0.0), new Point3d(5.0, -5.0, 0.0), new Point3d(-5.0, 0.0, 5.0), new Point3d(0.0, 0.0, 0.0), new Point3d(5.0, 0.0, 0.0), new Point3d(-5.0, 5.0, 10.0), new Point3d(0.0, 5.0, 5.0), new Point3d(5.0, 5.0, 0.0) }, 3, 3, 2, 2));
            var l = inputs.AddSurfaceLocus("Locus", "Lc", "Evaluation locus.");
            l.Set(SurfaceLocus.FromNormalised(new Point2d(0.5, 0.5)));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            var maxC = outputs.AddNumber("Maximum", "C¹", "Maximum (absolute) principal curvature.");
            var minC = outputs.AddNumber("Minimum", "C²", "Minimum (absolute) principal curvature.");
            var maxD = outputs.AddVector("Max direction", "K¹", "Principal curvature direction corresponding to $C¹$.");
            var minD = outputs.AddVector("Min direction", "K²", "Principal curvature direction corresponding to $C²$.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItemWithSurfaceAssistant(0, out object? surface, out var sa);
            access.GetItem(1, out SurfaceLocus? locus);

            if (!sa.EvaluateCurvature(surface, locus, out var rhCurv))
            {
                access.AddError("Unsupported Surface", "The curvature could not be determined for this surface at this locus.");
                return;
            }

            // The anchor metadata carries the evaluated surface point. It is attached to both
            // direction vectors, which ties each vector to the location where it was measured. A
            // single meta instance serves both.
            var meta = MetaData.Empty.Add(StandardNames.Display.Anchor, rhCurv.Point);

            // No sorting happens here. Which value lands in "Maximum" depends on the order the
            // curvature result returns at index 0 and 1.
            access.SetItem(0, rhCurv.Kappa(0));
            access.SetItem(1, rhCurv.Kappa(1));
            access.SetPear(2, Pear(rhCurv.Direction(0), meta));
            access.SetPear(3, Pear(rhCurv.Direction(1), meta));
        }

        #endregion
    }
}
