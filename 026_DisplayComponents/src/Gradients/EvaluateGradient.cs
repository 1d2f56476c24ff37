/*
 * Samples a gradient at one parameter and outputs the colour found there. Process passes the
 * parameter straight to ColourAt. When that call reports failure, no colour is set and an error
 * quoting the parameter is added instead.
 */
using System.Runtime.CompilerServices;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Data;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Eto.Drawing;

namespace DisplayComponents.Gradients
{
    [IoId("00000000-39e3-4913-b1fc-af0109cb3c94")]
    [Author("ObleDor")]
    public sealed class EvaluateGradient : Component
    {
        public EvaluateGradient() : base(new Nomen("Evaluate Gradient", "Compute the colour of a gradient at a given parameter.", "Display", "Gradient", 10, Rank.Normal))
        {

        }

        public EvaluateGradient(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGradient("Gradient", "Gr", "Gradient to evaluate.",
                Access.Item, Requirement.MustExist).Set(StandardGradients.Matter);

            // Process does not clamp this value, so whatever number arrives is handed to ColourAt
            // unchanged.
            inputs.AddNumber("Parameter", "t", "Evaluation parameter.", new UiNumber(3, 0m, -1m, 2m), Access.Item, Requirement.MustExist);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddColour("Colour", "Cl", "Colour of the gradient at the given parameter.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Gradient gradient);
            access.GetItem(1, out double t);


            // ColourAt signals failure through its return value rather than an exception, which is
            // why the output is only set on the true branch.
            if (gradient.ColourAt(t, out Colour colour))
            {
                access.SetItem(0, colour);
            }
            else
            {
                // NumberFormat.Honest formats t for the message, so the user sees the exact value
                // that could not be evaluated.
                access.AddError("Invalid gradient parameter.", "Gradient could not be evaluated at " + NumberFormat.Honest.Format(t) + ".");
            }
        }
    }
}
