/*
 * Grasshopper component that reads one encoded text and asks MetaValue.TryDeserialise to rebuild
 * the value it describes, forwarding any message from that call to the component and passing the
 * rebuilt pear to a generic output.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace TextComponents.Analysis
{
    // This attribute specifies the unique id for the component. The build-in guid generator is
    // useful for this.
    [IoId("00000000-8c6e-4e38-88d2-fa1a0cb79e55")]
    [Author("ObleDor")]
    public sealed class DeserialiseValue : Component
    {
        public DeserialiseValue() :
          base(new Nomen("Deserialise Value", "Deserialise a text and recreate the value encoded therein.", "Text", "Encoding", 1, Rank.Normal)) { }
        public DeserialiseValue(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // Default code so the component produces a value as soon as it is placed.
            const string sample = "A:H4sIAAAAAAAAE2NijP////9/BiYGCGBzSQ1ODakEizkwMGS5FyUWF2fkFxSkFhnphVQWpBbrBWckgqiQ0qRUHQVkeR2FsNSi4sz8PFtLPUsQghI6Cs6lOSWlRam2eamlJUWJOToKAaVJOZnJ3qmVIfnZqXm2eaU5OWCbwxLBNv/5/58X6iDc4IM9ifIOqOIPoPSHegBNlFz8BQEAAA==";
            inputs.AddText("Code", "Tx", "Text encoding a value.", Access.Item, Requirement.MustExist).Set(sample);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Value", "Vl", "Value decoded from text.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out string code);

            // The returned success flag is not read; the outcome reaches the user only through the
            // message, and the pear is written out whatever it holds.
            MetaValue.TryDeserialise(code, out IPear pear, out Message message);
            if (message is not null) { access.AddMessage(message); }

            access.SetPear(0, pear);
        }
    }
}
