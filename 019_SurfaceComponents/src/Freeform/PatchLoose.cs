/*
 * Grasshopper component that fits one patch Brep through a twig of curves and optional points.
 * Process reads its four inputs by index and clamps the span count and flexibility. It maps
 * flexibility from the 0–10 UI scale onto a power of ten and gathers the curves and valid points
 * into one geometry list. That list goes with the absolute tolerance to Brep.CreatePatch, and a
 * null result becomes an error instead of output.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.Collections;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-85ed-4a40-a698-ee89c3e42a68")]
    [Author("JordanK")]
    public sealed class PatchLoose : Component, IPinCushion
    {
        public PatchLoose()
          : base(new Nomen("Patch Loose", "Create a loosely fitted patch surface through a collection of curves and points.", "Surface", "Freeform", 2, Rank.Normal)) { }

        public PatchLoose(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // Process reads these inputs by position, so the order added here must stay in step
            // with its indices: curves 0, points 1, spans 2, flexibility 3.
            inputs.AddCurve("Curves", "Cr", "Boundary and interior curves to patch.", access: Access.Twig);
            inputs.AddPoint("Points", "Pt", "Optional points to coincide with the patch.", access: Access.Twig, requirement: Requirement.MayBeMissing);
            inputs.AddInteger("Spans", "Sp", "Number of spans of the patch surface.", new UiInteger(20, 1, 100), access: Access.Item);
            inputs.AddNumber("Flexibility", "Fx", "Flexibility of the surface in areas with few or distant constraints. Flexibility must be between zero (most stiff) and ten (most flexible).", new UiNumber(2, 5m, 0m, 10m), access: Access.Item);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Patch", "Pa", "Patch surface fitted to the curves and points.", access: Access.Item);
        }

        /// <summary>
        /// Maps the 0–10 UI value onto a logarithmic scale as 10^(flex − 5) after clipping, so 0
        /// gives 0.00001, 5 gives 1 and 10 gives 100000, and anything outside 0–10 behaves like the
        /// nearer end.
        /// </summary>
        internal static double GrasshopperFlexibilityToRhinoFlexibility(double flex)
        {
            return Math.Pow(10.0, flex.Clip(0.0, 10.0) - 5.0);
        }

        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
            }
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out ITwig twCurves);
            access.GetTwig(1, out Twig<Point3d> twPoints);
            access.GetItem(2, out int spans);
            access.GetItem(3, out double flexibility);

            // Out-of-range values are pulled into range by RectifyDomain before use, and the
            // quoted name is used in its message.
            access.RectifyDomain(ref spans, (1, 1000), "span count");
            access.RectifyDomain(ref flexibility, (0.0, 10.0), "flexibility");

            flexibility = GrasshopperFlexibilityToRhinoFlexibility(flexibility);

            var input_geom = new List<GeometryBase>();

            // Null twig items are filtered before conversion, and any curve that converts to null
            // is skipped afterwards, so only real curves reach the patch.
            IEnumerable<Curve> curves = CurveBroker.ToRhinoCurves(twCurves.NonNullItems);
            foreach (var curve in curves)
            {
                if (curve is not null)
                {
                    input_geom.Add(curve);
                }
            }

            // The point input may be missing, in which case the twig is null and only curves are
            // used; invalid points are dropped.
            if (twPoints is not null)
            {
                foreach (var pt in twPoints.NonNullItems)
                {
                    if (pt.IsValid)
                    {
                        input_geom.Add(new Point(pt));
                    }
                }
            }

            access.GetTolerance(out double tolerance);

            // RhinoCommon arguments in order: no starting surface, the same span count in u and v,
            // trim and tangency on, point spacing 1, the mapped flexibility, surface pull 0, and
            // no fixed edges (the four bools default to false), then the absolute tolerance.
            Brep? patch = Brep.CreatePatch(
              input_geom,
              null,
              spans,
              spans,
              true,
              true,
              1,
              flexibility,
              0.0,
              new bool[4],
              tolerance
            );

            if (patch is null)
            {
                access.AddError("Patch surface could not be created.", "Patch surface construction failed due to unknown reasons.");
                return;
            }

            access.SetItem(0, patch);
        }
    }
}
