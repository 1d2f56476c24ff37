/*
 * Wraps an input field and a function into the library FunctionField type, which the description
 * says applies the function to the field's values. The component only forwards both inputs; it
 * checks neither the field type nor the function.
 */
using Rhino.Geometry;

using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Grasshopper2.Components;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;

namespace VectorComponents.Fields
{
    [IoId("00000000-382c-4d28-a6ff-1779e9df2de3")]
    [Author("ObleDor")]
    sealed public class FunctionField : Component
    {
        public FunctionField()
          : base(
            nomen: new Nomen(
              name: "Function Field",
              info: "Apply a function to all the values in a field.",
              chapter: "Vector",
              section: "Field",
              slot: 5,
              rank: Rank.Normal
            )
          )
        {
        }

        public FunctionField(IReader reader)
          : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs
              .AddField("Field", "Fl", "Underlying field to operate on.")
              .Set(Vector3d.ZAxis);
            inputs
              .AddFunction("Function", "Fn", "Function to apply.")
              .Set(new LinearFunction());
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Modified Field", "Fl", "Modified instance of the underlying field.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Field field);
            access.GetItem(1, out Function function);

            // Fully qualified because this component class has the same name as the library field
            // type.
            access.SetItem(0, new Grasshopper2.Types.Fields.Standard.FunctionField(field, function));
        }
    }
}
