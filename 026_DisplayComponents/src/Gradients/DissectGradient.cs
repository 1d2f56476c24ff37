/*
 * Splits a grip-based gradient back into the four values that GradientFromGrips takes as inputs:
 * grip parameters, grip colours, the interpolation scheme and the colour space. Process accepts
 * only a GripGradient. For any other gradient type it adds an error and sets no outputs.
 * Parameters and colours go out as twigs in the order ToGripArray returns the grips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Data;
using Eto.Forms;
using Grasshopper2.Extensions;

namespace DisplayComponents.Gradients
{
    [IoId("00000000-37ff-42ac-b5a8-1cdd55298452")]
    [Author("ObleDor")]
    public sealed class DissectGradient : Component
    {
        public DissectGradient() : base(new Nomen("Dissect Gradient", "Dissect a colour gradient into grip parameters, colours, an interpolation scheme and a colour space.", "Display", "Gradient", 10, Rank.Normal))
        {

        }

        public DissectGradient(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGradient("Gradient", "Gr", "Gradient to dissect.",
                Access.Item, Requirement.MustExist).Set(StandardGradients.Matter);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumber("Grips", "Gr", "Grip parameters.", Access.Twig);
            outputs.AddColour("Colour", "Cl", "Grip colours.", Access.Twig);
            outputs.AddEnum<Progression>("Interpolation", "In", "Gradient interpolation scheme.", Access.Item);
            outputs.AddEnum<Space>("Colour Space", "Sp", "Gradient colour space.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Gradient gradient);

            if (gradient is GripGradient node)
            {
                // The mapping is normalised first, so grip parameters are read from the normalised
                // gradient rather than from the input's own mapping. The result is reassigned
                // because NormaliseMapping returns the gradient to use.
                node = node.NormaliseMapping();
                var gripsArray = node.ToGripArray();
                var gripTwig = gripsArray.Convert(grip => grip.Parameter);
                // Each output colour is the grip's Average. Both twigs are built from the same
                // grip array, so parameters and colours stay paired by index.
                var colourTwig = gripsArray.Convert(grip => grip.Average);

                access.SetTwig(0, gripTwig);
                access.SetTwig(1, colourTwig);
                access.SetItem(2, node.Progression);
                access.SetItem(3, node.Space);
            }
            else
            {
                // The message names the input through NameIn and formats the actual runtime type,
                // so the user sees which gradient kind was rejected.
                access.AddError("Incompatible Gradient Type.", "The '" + access.NameIn(0) + "' input contains a gradient of type '" + gradient.GetType().Format() + "' which cannot be dissected.");
            }
        }
    }
}
