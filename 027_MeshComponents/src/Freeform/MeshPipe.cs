/*
 * Wraps Mesh.CreateFromCurvePipe as a component. It reads a curve, a radius, a facet count, an
 * accuracy and a cap style, and converts the curve input through a curve assistant. It outputs a
 * single pipe mesh.
 */
using System;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace MeshComponents.Freeform
{
    [IoId("00000000-bda9-425b-92b0-df80a219ca42")]
    [Author("ObleDor")]
    public sealed class MeshPipe : Component
    {
        public MeshPipe() : base(new Nomen("Mesh Pipe", "Create a tube-shaped mesh with a specified number of facets.", "Mesh", "Freeform", 2, (Rank)10))
        {
        }

        public MeshPipe(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            // The default curve is an arc of radius 2 on the world XY plane, spanning three
            // quarters of a turn.
            inputs.AddCurve("Curve", "Cr", "Central curve for mesh pipe.").Set(new Arc(Plane.WorldXY, 2, 1.5 * Math.PI));
            inputs.AddNumber("Radius", "Rd", "Radius of pipe.").Set(0.5);
            inputs.AddInteger("Segments", "Sg", "Number of facets around the pipe.", new UiInteger(30, 1, 60));
            inputs.AddNumber("Accuracy", "Ac", "Value regulating the number of facets along the curve (0 = fewest facets, 1 = most facets) .", new UiNumber(3, 0.25m, 0, 1));
            inputs.AddEnum("Cap Type", "Cp", "Type of cap at each discontinuity along the curve.", MeshPipeCapStyle.Dome);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "Ms", "Constructed mesh pipe.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItemWithCurveAssistant(0, out object? input, out ICurveAssistant assistant);
            access.GetItem(1, out double radius);
            access.GetItem(2, out int segments);
            access.GetItem(3, out double accuracy);
            access.GetItem(4, out MeshPipeCapStyle cap);

            // A cross-section needs at least three facets to enclose the curve, so the segment
            // count is brought up to 3 at minimum, and accuracy into 0 to 1.
            access.RectifyDomain(ref segments, (3, int.MaxValue), "segments");
            access.RectifyDomain(ref accuracy, (0, 1), "accuracy");

            Curve? curve = assistant.ConvertToRhinoCurve(input);
            if (curve is null)
            {
                access.AddError("Unknown curve type.", "Data can not be converted to a known curve type.");
                return;
            }

            // Accuracy from 0 to 1 is scaled to a whole number from 0 to 100; e.g. 0.25 becomes 25
            // and 0.333 becomes 33. The false argument asks for a smooth rather than a faceted
            // pipe.
            access.SetItem(0, Mesh.CreateFromCurvePipe(curve, radius, segments, (int) Math.Round(accuracy * 100), cap, false, null));
        }
    }
}
