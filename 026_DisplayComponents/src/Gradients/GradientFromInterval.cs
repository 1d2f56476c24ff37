/*
 * Spreads a list of colours across a numeric interval and builds a grip gradient from them.
 * Process rejects an invalid or zero-length interval, or an empty colour list, with an error.
 * Otherwise it places grips according to how many colours there are. The colour space is taken
 * from the first colour, and the GripGradient is output with the chosen interpolation scheme.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Parameters;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Rhino.Geometry;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Data;
using Eto.Forms;

namespace DisplayComponents.Gradients
{
    [IoId("00000000-96fa-4d8f-bd2c-02affd16e19b")]
    [Author("ObleDor")]
    public sealed class GradientFromInterval : Component
    {
        public GradientFromInterval() : base(new Nomen("Gradient From Interval", "Create a colour gradient within a given numeric interval.", "Display", "Gradient", 1, Rank.Normal))
        {

        }

        public GradientFromInterval(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddInterval("Interval", "In", "Interval within which to distribute the colours.", Access.Item, Requirement.MustExist).Set(new Interval(0.0, 1.0));
            inputs.AddColour("Colours", "Cl", "Sequence of grip colours.", Access.Twig, Requirement.MustExist).Set(
                OpenColor.Lime4, OpenColor.Teal5, OpenColor.Cyan6, OpenColor.Blue7
            );
            // Interval and Interpolation share the nickname In. Process reads inputs by index, so
            // the clash does not affect it.
            inputs.AddEnum("Interpolation", "In", "Gradient interpolation scheme.", Progression.Gaussian, Access.Item, Requirement.MustExist);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGradient("Gradient", "Gr", "Colour gradient within interval.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Interval interval);
            access.GetTwig<Colour>(1, out var colourTwig);
            access.GetItem(2, out Progression progression);

            // IsSingleton catches a zero-length interval such as 3 to 3. A reversed interval such
            // as 1 to 0 passes, and then puts the first colour at 1.
            if(!interval.IsValid || interval.IsSingleton)
            {
                access.AddError("Invalid interval.", "The '" + access.NameIn(0) + "' input must contain a valid, non-zero interval.");
                return;
            }
            if(colourTwig.ItemCount == 0)
            {
                access.AddError("Insufficient grips.", "At least one gradient colour is required.");
                return;
            }

            var gripList = new List<GradientGrip>();
            var colours = colourTwig.NonNullItems.ToArray();

            // A single colour becomes one grip at the interval's midpoint, for example 15 for 10
            // to 20.
            if(colours.Length == 1)
            {
                gripList.Add(new GradientGrip(interval.Mid, colours[0]));
            }
            else if(colours.Length == 2)
            {
                gripList.Add(new GradientGrip(interval.T0, colours[0]));
                gripList.Add(new GradientGrip(interval.T1, colours[1]));
            }
            else
            {
                // For three or more colours, ArrayTo produces normalised parameters between 0 and
                // 1. ParameterAt maps each one into the interval as T0 + t·(T1 − T0), so 0.5 on 10
                // to 20 gives 15. Each parameter is paired with the colour at the same index.
                var parameters = 0.0.ArrayTo(1.0, colours.Length - 1);
                for (int i = 0; i < parameters.Length; i++)
                {
                    gripList.Add(new GradientGrip(interval.ParameterAt(parameters[i]), colours[i]));
                }
            }

            // The gradient adopts the first colour's space. Hsp is replaced by Lab and Icon
            // by Rgb before the gradient is built.
            var space = colours[0].Space;
            if(space == Space.Hsp)
            {
                space = Space.Lab;
            }
            else if(space == Space.Icon)
            {
                space = Space.Rgb;
            }
            // The cast to Space3 comes after the substitution above, so Hsp and Icon never reach
            // it.
            var gradient = new GripGradient(progression, (Space3)space, gripList.ToArray());

            access.SetItem(0, gradient);
        }
    }
}
