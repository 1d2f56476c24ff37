/*
 * Builds a flow field from a twig of guide curves, a falloff function and a nearest-only flag. It
 * forwards them to the library FlowField type, which is fully qualified because this component
 * shares its name. Null curves are dropped before construction.
 */
using System.Linq;

using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Fields.Standard;

namespace VectorComponents.Fields
{
    [IoId("00000000-f6b8-4360-8aff-b98cfe9b75fb")]
    [Author("ObleDor")]
    sealed public class FlowField : Component
    {
        public FlowField()
          : base(
              nomen: new Nomen(
                  name: "Flow Field",
                  info: "Create a field with flow directions along curves.",
                  chapter: "Vector",
                  section: "Field",
                  slot: 3,
                  rank: Rank.Obscure
                )
            )
        {
        }

        public FlowField(IReader reader)
          : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            // Twig access makes one field from every curve in the tree rather than one field per
            // branch.
            inputs
                .AddCurve("Curves", "Cr", "Direction guiding curves.", Access.Twig);
            inputs
                .AddFunction("Falloff Function", "Ff", "Charge falloff as a function of distance.")
                .Set(new ReciprocalFunction(-1.0, 0.0, 2));
            inputs
               .AddBoolean(
                    "Limit Nearest", "Ln",
                    truePreset: ("Nearest", "Consider only the nearest object."),
                    falsePreset: ("All", "Consider the combined effects of all objects."),
                    info: "Limit the direction of any locus to the nearest curve only."
                )
               .Set(false);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Flow Field", "Fl", "Field representing flow directions along the guide curves.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out var twig);
            access.GetItem(1, out Function function);
            access.GetItem(2, out bool limitNearest);

            // Arguments go in the order curves, flag, function, which differs from FleeField's
            // constructor order.
            access.SetItem(0, new Grasshopper2.Types.Fields.Standard.FlowField(twig.NonNullPears.ToArray(), limitNearest, function));
        }
    }
}
