/*
 * Takes a gradient and returns it remapped so that its lower and upper limits are either automatic
 * or fixed. Process reads the gradient and resolves each flag from its input. When an input is
 * missing, the flag comes from the gradient's current mapping instead. The gradient is then
 * remapped with the resulting mapping. Both flags default to true, so with nothing connected both
 * limits become automatic.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Eto.Forms;

namespace DisplayComponents.Gradients
{
    [IoId("00000000-b56b-43dd-9898-0188318a5c44")]
    [Author("ObleDor")]
    public sealed class AutomateGradient : Component
    {
        public AutomateGradient() : base(new Nomen("Auto Gradient Limits", "Make the gradient limits automatically adapt to local conditions.", "Display", "Gradient", 1, Rank.Normal))
        {

        }

        public AutomateGradient(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGradient("Gradient", "Gr", "Gradient to modify.",
                Access.Item, Requirement.MustExist).Set(StandardGradients.Matter);
            inputs.AddBoolean("Lower", "Lo", "If true, the lower gradient limit will automatically adapt to local conditions. If false, the lower gradient limit remains constant. If omitted, the existing lower limit behaviour remains intact.",
                Access.Item, Requirement.MayBeMissing).Set(true);
            inputs.AddBoolean("Upper", "Up", "If true, the upper gradient limit will automatically adapt to local conditions. If false, the upper gradient limit remains constant. If omitted, the existing upper limit behaviour remains intact.",
                Access.Item, Requirement.MayBeMissing).Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGradient("Gradient", "Gr", "Modified gradient.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Gradient gradient);

            bool lower;
            bool upper;
            // GetItem returning false means no value arrived, and the flag then keeps the
            // gradient's current setting. Example: Lower missing, Upper false and a mapping with
            // AutoLower true give WithAutomaticLimits(true, false).
            if (!access.GetItem(1, out lower))
            {
                lower = gradient.Mapping.AutoLower;
            }
            if (!access.GetItem(2, out upper))
            {
                upper = gradient.Mapping.AutoUpper;
            }

            // The new mapping is derived from the input gradient's own mapping, so only the two
            // automatic-limit flags are set here; Remap returns the gradient that is output.
            gradient = gradient.Remap(gradient.Mapping.WithAutomaticLimits(lower, upper));

            access.SetItem(0, gradient);
        }
    }
}
