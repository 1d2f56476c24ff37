/*
 * Lofts one surface through a twig of section curves, steered by an options tuple. Process
 * converts the curves and requires at least two of them. It reads the tuple with the LoftOptions
 * helpers and reconciles the rebuild and refit settings. It then picks one of three Brep loft
 * calls. Only the first Brep of the result is emitted, and an empty result sets nothing.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-3e24-44e9-82de-919a63af803b")]
    [Author("ObleDor")]
    [Obsolete]
    public sealed class LoftFromCurves_OBSOLETE : Component
    {
        public LoftFromCurves_OBSOLETE() : base(new Nomen("Loft From Curves", "Create a lofted surface which passes through given section curves.", "Surface", "Freeform", 5, Rank.Normal))
        { }

        public LoftFromCurves_OBSOLETE(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("Curves", "Cr", "Loft section curves.", Access.Twig);
            // The default tuple holds only type and closed entries, so rebuild and refit start out
            // unset.
            inputs.AddTuple("Options", "Op", "Lofting options. These options can be created using separate components available in the Surface-Freeform panel.").Set(LoftOptions.DefaultOptions);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Loft Surface", "Sf", "Surface lofted through the section curves.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out var inputA);
            access.GetItem(1, out NTuple options);

            // Nulls are dropped from the converted array. Comparing the remaining length with
            // ItemCount below is what detects the loss: five items with one null leave four curves
            // and raise a warning.
            Curve[] inputC = CurveBroker.ToRhinoCurves(inputA.NonNullItems).ToArray();
            inputC = inputC.RemoveAll(crv => crv is null);

            if (inputC.Length < 2)
            {
                access.AddError($"The '{access.NameIn(0)}' input contains insufficient curves.", "At least two curves are required for a loft.");
                return;
            }
            if (inputC.Length != inputA.ItemCount)
                access.AddWarning($"The '{access.NameIn(0)}' input contains invalid curves.", "Invalid or unknown curve data has been removed from the section list.");

            // ParseLoftOptions returns false only when none of its entries could be read, for
            // example when the tuple is empty.
            if (!LoftOptions.ParseLoftOptions(options, out var type, out var closed, out var rebuild, out var refit, out var p0, out var p1))
            {
                access.AddError($"The '{access.NameIn(1)}' input contains invalid options.", "Loft options must be formatted in a specific way, consider using the 'Loft Options' component to generate a valid set of options.");
                return;
            }

            // After this call an unused rebuild is int.MinValue and an unused refit is NaN. The
            // branches below rely on that: NaN > 0 is false, so rebuild MinValue with refit 0.01
            // takes the refit branch, while rebuild 5 takes the rebuild branch.
            string warning = LoftOptions.FixConflictingRefitAndRebuildOptions(ref rebuild, ref refit);
            if (!string.IsNullOrWhiteSpace(warning))
                access.AddWarning($"The '{access.NameIn(1)}'input contains invalid options.", warning);

            Brep[] loft;
            // Rebuild wins over refit, and the plain loft is the fallback when neither is set.
            if (rebuild > 1)
            {
                loft = Brep.CreateFromLoftRebuild(inputC, p0, p1, type, closed, rebuild);
            }
            else if (refit > 0)
            {
                loft = Brep.CreateFromLoftRefit(inputC, p0, p1, type, closed, refit);
            }
            else
            {
                loft = Brep.CreateFromLoft(inputC, p0, p1, type, closed);
            }

            if (loft.IsNullOrEmpty())
            {
                access.AddError("Lofting failure.", "The loft surface could not be resolved given this set of section curves and options.");
            }
            else if (loft.Length > 1)
            {
                // This is reported as an error, yet the first fragment is still written to the
                // output.
                access.AddError("Lofting failure.", "The loft surface as resolved consists of multiple disjoint fragments, only the first of which is outputted.");
                access.SetItem(0, loft[0]);
            }
            else
            {
                access.SetItem(0, loft[0]);
            }
        }
    }
}
