/*
 * Lofts one Brep through a twig of section curves, using a chosen loft type, optional closure,
 * optional start and end points, and optional rebuild or refit. Process maps the Grasshopper loft
 * enum to Rhino's LoftType and resolves settings that clash with start or end points. It then
 * converts and filters the curves and normalises the rebuild and refit inputs through
 * FixConflictingRefitAndRebuildOptions. Finally it picks one of three Brep loft calls. Only the
 * first Brep of the result is output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Rhino;
using Rhino.Geometry;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-a57b-406c-bf41-a214df0ea382")]
    [Author("ObleDor")]
    public sealed class LoftFromCurves : ModularComponent
    {
        public LoftFromCurves()
          : base(new Nomen("Loft From Curves", "Create a lofted surface which passes through given section curves.", "Surface", "Freeform", 5, Rank.Important)) { }

        public LoftFromCurves(IReader reader)
          : base(reader) { }

        #region io

        protected override void AddInputs(ModularInputAdder inputs)
        {
            inputs.RegularAdder.AddCurve("Curves", "Cr", "Loft section curves.", Access.Twig);


            // Inputs are added in order, so Type, Closed, Start, End, Rebuild and Refit take
            // indices 1 to 6. The icon assignments and the GetItem calls below depend on these
            // positions.
            inputs.AddEnum<GrasshopperLoft>("Type", "Ty", "Loft type.", "Shape", OpenColor.Lime5, GrasshopperLoft.Normal, Access.Item, Requirement.MustExist);
            inputs.AddHiddenBoolean("Closed", "Cl", "If true, the lofted surfaces will wrap from the last to the first section curve.", "Shape", OpenColor.Lime6, Access.Item, Requirement.MustExist).Set(new[] { false });

            inputs.AddHiddenPoint("Start Point", "Pa", "Optional start point of lofted surface.", "Points", OpenColor.Blue5, Access.Item, Requirement.MayBeMissing);
            inputs.AddHiddenPoint("End Point", "Pb", "Optional end point of lofted surface.", "Points", OpenColor.Blue6, Access.Item, Requirement.MayBeMissing);

            inputs.AddHiddenInteger("Rebuild", "Rb", "Optional rebuild control point count. If omitted, the resulting surface will not be rebuild.", "Process", OpenColor.Pink7, Access.Item, Requirement.MayBeMissing);
            inputs.AddHiddenNumber("Refit", "Rf", "Optional refit tolerance. If omitted, the resulting surface will not be refitted.", "Process", OpenColor.Pink8, Access.Item, Requirement.MayBeMissing);

            // The icon keys are set by index, so reordering the inputs above would attach the
            // icons to the wrong inputs.
            inputs[3].CustomValues.Set("__icon", "StartPointOption");
            inputs[4].CustomValues.Set("__icon", "EndPointOption");
            inputs[5].CustomValues.Set("__icon", "RebuildOption");
            inputs[6].CustomValues.Set("__icon", "RefitOption");
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            outputs.RegularAdder.AddSurface("Loft Surface", "Sf", "Surface lofted through the section curves.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out var curves);
            access.GetItem(1, out GrasshopperLoft type);
            access.GetItem(2, out bool closed);

            // A missing point becomes Point3d.Unset, whose IsValid is false, so that end of the
            // loft is unconstrained.
            if (!access.GetItem(3, out Point3d start))
                start = Point3d.Unset;

            if (!access.GetItem(4, out Point3d end))
                end = Point3d.Unset;

            // The rebuild and refit flags are true only when a value was actually supplied.
            var rebuild = access.GetItem(5, out int count);
            var refit = access.GetItem(6, out double tolerance);

            // ReSharper disable once RedundantAssignment
            var loftType = LoftType.Normal;
            // Ruled maps to Rhino's Straight type. Any unlisted enum value keeps the Normal
            // default set above.
            switch (type)
            {
                case GrasshopperLoft.Loose:
                    loftType = LoftType.Loose;
                    break;
                case GrasshopperLoft.Normal:
                    loftType = LoftType.Normal;
                    break;
                case GrasshopperLoft.Tight:
                    loftType = LoftType.Tight;
                    break;
                case GrasshopperLoft.Uniform:
                    loftType = LoftType.Uniform;
                    break;
                case GrasshopperLoft.Ruled:
                    loftType = LoftType.Straight;
                    break;
            }

            // Supplying either point downgrades Uniform to Normal and forces an open loft, with a
            // warning for each.
            if (start.IsValid || end.IsValid)
            {
                if (loftType == LoftType.Uniform)
                {
                    access.AddWarning("Invalid Type", $"The '{nameof(GrasshopperLoft.Uniform)}' loft type is not compatible with start or end points.");
                    loftType = LoftType.Normal;
                }

                if (closed)
                {
                    access.AddWarning("Invalid Settings", "Closed lofts are not compatible with start or end points.");
                    closed = false;
                }
            }

            // Converts the non-null items and then drops those that failed to convert to a Rhino
            // curve.
            var sections = CurveBroker.ToRhinoCurves(curves.NonNullItems).ToArray().RemoveAll(c => c is null);

            if (sections.Length < 2)
            {
                access.AddError("Insufficient Curves", "At least two curves are required for a loft.");
                return;
            }

            // Any difference from the twig's item count means some data was discarded, but the
            // loft still proceeds.
            if (sections.Length != curves.ItemCount)
                access.AddWarning("Invalid Curves", $"Invalid or unknown curve data has been removed from the section list.");

            // After this call, at most one of rebuild and refit is true, and their values are
            // valid or unset.
            FixConflictingRefitAndRebuildOptions(access, ref rebuild, ref refit, ref count, ref tolerance);

            Brep[] loft;
            // Rebuild takes precedence in this chain, although the call above has already cleared
            // refit whenever both were set.
            if (rebuild)
                loft = Brep.CreateFromLoftRebuild(sections, start, end, loftType, closed, count);
            else if (refit)
                loft = Brep.CreateFromLoftRefit(sections, start, end, loftType, closed, tolerance);
            else
                loft = Brep.CreateFromLoft(sections, start, end, loftType, closed);

            // A null or empty result produces an error and leaves the output unset.
            if (loft.IsNullOrEmpty())
            {
                access.AddError("Lofting Failure", "The loft surface could not be created given this set of section curves and options.");
                return;
            }

            // Several disjoint fragments still produce output: the first fragment is emitted
            // together with an error.
            if (loft.Length > 1)
            {
                access.AddError("Lofting Failure", "The loft surface as created consists of multiple disjoint fragments, only the first of which is outputted.");
                access.SetItem(0, loft[0]);
                return;
            }

            access.SetItem(0, loft[0]);
        }
        #endregion

        /// <summary>
        /// Normalises the optional rebuild and refit settings. An unused rebuild count becomes 0,
        /// and an unused refit tolerance becomes RhinoMath.UnsetValue. A rebuild count below 2 is
        /// raised to 2 with a warning. A refit tolerance that is unset or NaN silently turns refit
        /// off. A tolerance below ZeroTolerance, such as 0 or -1, turns refit off with a warning.
        /// If both remain on, refit is dropped. For example, rebuild 5 with refit 0.01 ends as
        /// rebuild 5 and no refit.
        /// </summary>
        public static void FixConflictingRefitAndRebuildOptions(IDataAccess access, ref bool rebuild, ref bool refit, ref int rebuildCount, ref double refitTolerance)
        {
            if (!rebuild)
            {
                rebuildCount = 0;
            }
            else if (rebuildCount < 2)
            {
                access.AddWarning("Invalid Rebuild", "Rebuilt control point count must be at least 2.");
                rebuildCount = 2;
            }

            if (!refit)
            {
                refitTolerance = RhinoMath.UnsetValue;
            }
            else if (refitTolerance == RhinoMath.UnsetValue)
            {
                refit = false;
                refitTolerance = RhinoMath.UnsetValue;
            }
            else if (double.IsNaN(refitTolerance))
            {
                refit = false;
                refitTolerance = RhinoMath.UnsetValue;
            }
            else if (refitTolerance < RhinoMath.ZeroTolerance)
            {
                access.AddWarning("Invalid Refit", "Refitting tolerance must be a significantly positive number.");
                refit = false;
                refitTolerance = RhinoMath.UnsetValue;
            }

            if (refit & rebuild)
            {
                access.AddWarning("Invalid Settings", $"A surface may be refitted or rebuild, but not both. The refitting tolerance will be ignored.");
                refit = false;
                refitTolerance = RhinoMath.UnsetValue;
            }
        }
    }
}
