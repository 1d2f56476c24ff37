/*
 * Grasshopper component that takes any value from a generic input and asks MetaValue.TrySerialise
 * to encode it as text, forwarding any message from that call and writing the code to the output.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TextComponents.Analysis
{
    [IoId("00000000-f0fe-4844-b9f6-ba21952a1571")]
    [Author("ObleDor")]
    public sealed class SerialiseValue : Component
    {
        public SerialiseValue() :
          base(new Nomen("Serialise Value", "Serialise a value by converting it into an encoded text.", "Text", "Encoding", 1, Rank.Normal)) { }
        public SerialiseValue(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // Default is a circle of radius 5 on the world XY plane.
            var sample = new Circle(Plane.WorldXY, 5.0);
            inputs.AddGeneric("Value", "Vl", "Value to serialise.", Access.Item, Requirement.MustExist).Set(sample);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddText("Code", "Tx", "Text encoding the given value.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetIPear(0, out IPear data);
            // With no input value the method returns before serialising, leaving the output unset.
            if (data is null) { return; }

            // The success flag is not read; problems reach the user through the message.
            MetaValue.TrySerialise(data, out string code, out Message message);
            if (message is not null) { access.AddMessage(message); }

            access.SetItem(0, code);
        }
    }
}
