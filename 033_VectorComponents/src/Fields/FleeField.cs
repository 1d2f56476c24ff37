/*
 * Builds a flee field from a twig of shapes, a distance falloff function and a nearest-only flag.
 * All three inputs are handed unchanged to the library FleeField type, apart from dropping null
 * shapes. The field is the component's only output; this class does no geometry work itself.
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
    [IoId("00000000-6d07-4289-933c-993aa06a4474")]
    [Author("ObleDor")]
    sealed public class FleeField : Component
    {
        public FleeField()
          : base(
              nomen: new Nomen(
                  name: "Flee Field",
                  info: "Create a field out of directions moving away from the nearest shape.",
                  chapter: "Vector",
                  section: "Field",
                  slot: 1,
                  rank: Rank.Obscure
                )
            )
        {
        }

        public FleeField(IReader reader)
          : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            // Twig access collects the whole shape tree in one call, so a single field is built
            // from every shape.
            inputs
                .AddGeneric("Shapes", "Sh", "Collection of shapes. Allowed types are limited to points, planes, curves and surfaces.", Access.Twig);
            // The default falloff is the number 1.0 converted to a function.
            inputs
                .AddFunction("Falloff Function", "Ff", "Motion falloff as a function of distance.")
                .Set((Function)1.0);
            inputs
                .AddBoolean(
                    "Limit Nearest", "Ln",
                    truePreset: ("Nearest", "Consider only the nearest object."),
                    falsePreset: ("All", "Consider the combined effects of all objects."),
                    info: "If true, the fleeing direction only takes into account the nearest shape."
                )
                .Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Flee Field", "Fl", "Field representing directions fleeing away from shapes.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out var twig);
            access.GetItem(1, out Function function);
            access.GetItem(2, out bool limitNearest);

            // The library type is fully qualified because this component class has the same name.
            // NonNullPears drops null entries. The argument order here is function, flag, shapes,
            // unlike FlowField.
            access.SetItem(0, new Grasshopper2.Types.Fields.Standard.FleeField(function, limitNearest, twig.NonNullPears.ToArray()));
        }
    }
}
