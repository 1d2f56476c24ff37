/*
 * Grasshopper component that builds a constant-radius pipe Brep around one rail curve. Process
 * converts the rail through CurveBroker, reads the absolute and angular tolerances, and takes the
 * radius from the field input when that field is a constant scalar field. It then calls
 * Brep.CreatePipe, and AssignPipe turns the resulting array into either the single output surface
 * or an error. The varying-pipe component shares AssignPipe.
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
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-0b04-4c6d-a90e-22c06efd1f1a")]
    [Author("JordanK")]
    public sealed class PipeSurface : Component, IPinCushion
    {
        public PipeSurface()
          : base(new Nomen("Pipe Surface", "Create a pipe with a constant radius around a curve.", "Surface", "Freeform", 3, Rank.Normal)) { }

        public PipeSurface(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("Rail", "Rl", "Rail curve at the centre of the pipe.")
                .Set(new Line(-2, -2, -2, 2, 2, 2));
            inputs.AddField("Radius", "Rd", "Radius of pipe.", new UiNumber(2, 0.5m, 0.1m, 100m));
            inputs.AddBoolean("Fit", "Ft", "Fit a single surface to the rail curve.", ("Fitted", "Fit a single surface to the rail."), ("Segmented", "Leave one surface per rail segment."))
                .Set(false);
            inputs.AddEnum("Cap", "Cp", "Pipe cap shape.", PipeCapMode.None);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Pipe Surface", "Pi", "Pipe surface around rail curve.");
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
            access.GetItem(0, out object? curve);
            access.GetItem(1, out Field field);
            access.GetItem(2, out bool fit);
            access.GetItem(3, out PipeCapMode cap);

            Curve? rail = CurveBroker.ToRhinoCurve(curve);
            if (rail is null)
            {
                access.AddError("Invalid Input", "The rail curve could not be converted to a Rhino compliant curve type.");
                return;
            }
            // Both tolerances come from GetTolerance overloads chosen by the out parameter's type;
            // the angle is passed to RhinoCommon in radians.
            access.GetTolerance(out double tolerance);
            Angle angularTolerance = default;
            access.GetTolerance(out angularTolerance);

            // NaN marks that no constant radius was found, and the pipe is only built once the
            // field has supplied one.
            double radius = double.NaN;
            if (field is ConstantScalarField cfld)
                radius = cfld.Constant;

            if (!double.IsNaN(radius))
            {
                // The true argument turns on local blending, and fit decides between one surface
                // fitted to the whole rail and one surface per rail segment.
                Brep[] breps = Brep.CreatePipe(rail, radius, true, cap, fit, tolerance, angularTolerance.Radians);
                AssignPipe(access, 0, breps);
            }
        }

        /// <summary>
        /// Accepts only a single-Brep result: a null or empty array reports Failed Pipe, exactly
        /// one Brep is written to the given output, and two or more report Partial Pipe with
        /// nothing written.
        /// </summary>
        internal static void AssignPipe(IDataAccess access, int output, Brep[]? pipe)
        {
            if (pipe.IsNullOrEmpty())
            {
                access.AddError("Failed Pipe", "Pipe shape could not be created around curve.");
            }
            else if (pipe.Length == 1)
            {
                access.SetItem(output, pipe[0]);
            }
            else
            {
                access.AddError("Partial Pipe", "No valid, continuous pipe shape could be created around curve.");
            }
        }
    }
}
