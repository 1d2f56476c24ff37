/*
 * Deforms a surface toward a set of curves and points by running a Rhino patch fit that starts
 * from the surface itself. Process gathers the valid curve and point constraints and converts the
 * flexibility value to Rhino's scale. It then calls Brep.CreatePatch with the source surface as
 * the starting surface and its span counts as the patch resolution. With no constraints at all,
 * the input object is passed through without being converted.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-32a5-407f-a0ae-fb79c1b87002")]
    [Author("ObleDor")]
    public sealed class PullSurface : Grasshopper2.Components.Component, IPinCushion
    {
        #region Classes
        public PullSurface() : base(new Nomen(name: "Pull Surface",
                                              info: "Pull a surface towards a collection of curves and points.",
                                              chapter: "Surface",
                                              section: "Modifier",
                                              slot: 2, rank: Rank.Important))
        { }
        public PullSurface(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddSurface("Surface", "Sf", "Surface to tweak.", Access.Item);
            inputs.AddCurve("Curves", "Cr", "Optional curves to pull towards.", Access.Twig, Requirement.MayBeMissing);
            inputs.AddPoint("Points", "Pt", "Optional points to pull towards.", Access.Twig, Requirement.MayBeMissing);
            inputs.AddNumber("Flexibility", "Fx", "Flexibility of the surface in areas with few or distant constraints. Flexibility is defined in the range zero (most stiff) to ten (most flexible).", new UiNumber(2, 5m, 0m, 10m));
            inputs.AddBoolean("Lock Edges", "Le", "Locked edge state. If true, the surface edges will remain in place.").Set(false);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Pulled Surface", "Sf", "Surface pulled towards curves and points.");
        }

        /// <summary>
        /// Absolute tolerance is the only pin listed, and it pairs with the GetTolerance call made
        /// before patching.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
            }
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out object surface);
            access.GetITwig(1, out ITwig curves);
            access.GetTwig(2, out Twig<Point3d> points);
            access.GetItem(3, out double flexibility);
            access.GetItem(4, out bool lockEdges);

            // The (0, 10) range matches the 0 to 10 scale described on the Flexibility input.
            access.RectifyDomain(ref flexibility, (0, 10), "flexibility");

            // The component's 0 to 10 scale is converted by PatchLoose into the value CreatePatch
            // expects as its flexibility argument.
            flexibility = PatchLoose.GrasshopperFlexibilityToRhinoFlexibility(flexibility);

            var geometry = new List<GeometryBase>();
            // CreatePatch takes GeometryBase, so curves pass through CurveBroker (null results
            // dropped), and valid points are wrapped in Point objects.
            if (curves != null)
                foreach (Curve c in CurveBroker.ToRhinoCurves(curves.NonNullItems))
                    if (c != null)
                        geometry.Add(c);
            if (points != null)
                foreach (Point3d p in points.NonNullItems)
                    if (p.IsValid)
                        geometry.Add(new Point(p));

            // With no constraints the original input object is output as is, so data that would
            // fail surface conversion still passes here without an error.
            if (geometry.Count == 0)
                access.SetItem(0, surface);
            else
            {
                Surface source = SurfaceBroker.ToSurface(surface, out string message);
                if (source == null)
                    access.AddError($"The '{access.NameIn(0)}' input does not contain a compatible surface data.", message);
                else
                {
                    access.GetTolerance(out double tolerance);
                    // The span counts come from the source surface in both directions. Trimming
                    // and tangency are off, point spacing is 1.0 and surface pull is 0.5. The one
                    // lock flag fills all four entries of the edge array.
                    Brep brep = Brep.CreatePatch(geometry, source, source.SpanCount(0), source.SpanCount(1), false, false, 1.0, flexibility, 0.5, new bool[] { lockEdges, lockEdges, lockEdges, lockEdges }, tolerance);
                    if (brep == null)
                        access.AddError("Patch surface could not be created.", "Patch surface construction failed due to unknown reasons.");
                    else
                    {
                        access.SetItem(0, brep);
                    }
                }

            }
        }
        #endregion
    }
}
