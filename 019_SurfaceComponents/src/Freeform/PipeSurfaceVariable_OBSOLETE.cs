/*
 * Obsolete form of the varying-pipe component whose cap input is a boolean rather than a cap-shape
 * enum. Its inputs keep the same order and defaults as PipeSurfaceVariable. That matters because
 * Process hands the data access straight to PipeSurfaceVariable.Solve, which reads inputs 0–2 by
 * index; only the cap is read here.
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
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-fb63-4516-8a36-7c211d7c4539")]
    [Author("JordanK")]
    [Obsolete]
    public sealed class PipeSurfaceVariable_OBSOLETE : Component, IPinCushion
    {
        public PipeSurfaceVariable_OBSOLETE()
          : base(new Nomen("Varying Pipe", "Create a pipe with varying radii at specified loci.", "Surface", "Freeform", 3, Rank.Normal, "Pipe Variable")) { }

        public PipeSurfaceVariable_OBSOLETE(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("Rail", "Rl", "Rail curve at the centre of pipe.")
                .Set(new Circle(Plane.WorldXY, 3.0));
            inputs.AddCurveLocus("Radius Loci", "Lc", "Loci of specified radii.", access: Access.Twig)
                .Set(new CurveLocus[] { CurveLocus.FromRatio(0.0), CurveLocus.FromRatio(0.25), CurveLocus.FromRatio(0.5), CurveLocus.FromRatio(0.75), CurveLocus.FromRatio(1.0) });
            inputs.AddNumber("Radii", "Rd", "Radii at loci.", access: Access.Twig)
                .Set(new double[] { 0.25, 1.0, 0.25, 1.0, 0.25 });
            // Input 3 is a boolean here and is read as one in Process, while the other inputs must
            // keep the indices that Solve expects.
            inputs.AddBoolean("Cap", "Cp", "Cap pipe ends with flat surfaces.", ("Cap", "Cap the pipe."), ("Open", "Leave the pipe open."))
                .Set(false);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Pipe Surface", "Pi", "Variable pipe surface around rail curve.");
        }

        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
                yield return AngularTolerancePin.Id;
            }
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(3, out bool cap);

            // True maps to flat caps and false to none, so no other cap shape of the enum can be
            // reached from this component.
            PipeSurfaceVariable.Solve(access, cap ? PipeCapMode.Flat : PipeCapMode.None);
        }
    }
}
