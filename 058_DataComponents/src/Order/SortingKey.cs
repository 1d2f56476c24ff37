/*
 * Turns one value into the textual sorting key that its type assistant produces. The key's string
 * form and its alternating text and number fragments go to the two outputs. If no assistant
 * supplies a key, a warning is raised and the value's string form is parsed into a key instead.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace DataComponents.Order
{
    [IoId("00000000-48d1-4ebd-95ba-c5e4f3e714a2")]
    [Author("ObleDor")]
    public sealed class SortingKey : Component
    {
        public SortingKey() 
          : base(new Nomen("Sorting Key", "Extract the sorting key of a given value. When collections contain differing or unknown types, items are sorted according to these keys, rather than type specific comparisons.", "Data", "Order", 1, Rank.Vital))
        { }

        public SortingKey(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Value", "Vl", "Value whose sorting key to extract.", Access.Item, Requirement.MustExist).Set(new Point3d(1, 2, 3));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddText("Sorting Key", "Sk", "Sorting key.", Access.Item);
            outputs.AddGeneric("Key Fragments", "Fr", "Alternating textual and numeric fragments of the key.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetIPear(0, out IPear pear);

            // A null item has no type to look up, so both outputs get the empty-set symbol
            // instead.
            if (pear is null)
            {
                access.SetItem(0, "∅");
                access.SetTwig(1, Garden.TwigFromList(new string[] { "∅"}));
                return;
            }

            Grasshopper2.Prose.Text key = null;

            var assistant = TypeAssistantServer.FindByType(pear.Type);
            if (assistant != null)
                key = assistant.Text(pear.Item);

            // Reached both when the type has no assistant and when the assistant returns no key.
            if (key is null)
            {
                access.AddWarning("Unknown data type.", $"Values of the type '{pear.Type.Format()}' do not have defined sorting keys. The results may be meaningless.");
                // Parsing the value's string form keeps the outputs filled, though that key's
                // ordering may not reflect the value itself.
                key = Grasshopper2.Prose.Text.Parse($"{pear.Item}", true);                
            }

            access.SetItem(0, $"{key}");
            access.SetTwig(1, Garden.ITwigFromList(key.Fragments));
        }
    }
}
