/*
 * Describes the type of one item: a display name, the full programmatic name, a description of the
 * value, and whether a type assistant knows the type. A null item gets fixed placeholder texts and
 * false. Otherwise the assistant found for the pear's type supplies the description; without an
 * assistant, the item's own ToString is used.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using static Grasshopper2.Prose;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MetaComponents.Inspect
{
    /// <summary>
    /// Inspect data type.
    /// </summary>
    [IoId("00000000-b36a-4ed2-97a8-1c5b8985ad43")]
    [Author("JDoe")]
    public sealed class InspectDataType : Component
    {
        /// <summary>Deserializing constructor.</summary>
        public InspectDataType(IReader reader)
            : base(reader)
        {
        }

        /// <summary>Promoting constructor.</summary>
        public InspectDataType()
            : base(new Nomen("Inspect Data Type", "Determine the exact types of existing data.", "Data", "Metric", 1, Rank.Normal))
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Data", "Dt", "Data to inspect.", Access.Item, Requirement.MustExist);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddText("Type Name", "Tn", "The human-centric name of the data type. This may differ on different Grasshopper setups.");
            outputs.AddText("Full Name", "Fn", "The exact programmatic name of the data type.");
            outputs.AddText("Description", "Ds", "Description of actual value.");
            outputs.AddBoolean("Known Type", "Kn", "Value indicating whether Grasshopper knows how to work with this data type.");
        }

        protected override void Process(IDataAccess access)
        {
            // Inputs

            access.GetIPear(0, out IPear pear);

            // Null items still set all four outputs, so downstream lists keep one entry per input
            // item.
            if (pear is null)
            {
                access.SetItem(0, "none");
                access.SetItem(1, "none");
                access.SetItem(2, "null");
                access.SetItem(3, false);
                return;
            }
            
            // The type is taken from the pear rather than by calling GetType on the item.
            Type type = pear.Type;

            // Processing

            access.SetItem(0, Naming.Format(type, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Upper));
            access.SetItem(1, type.FullName);

            // One lookup drives both remaining outputs: a found assistant supplies the description
            // and marks the type as known; otherwise the item's ToString is the description and
            // the type counts as unknown.
            var assistant = TypeAssistantServer.FindByType(type);
            if (assistant is null)
            {
                access.SetItem(2, pear.Item.ToString());
                access.SetItem(3, false);
            }
            else
            {
                access.SetItem(2, assistant.DescribePrimary(pear));
                access.SetItem(3, true);
            }
        }
    }
}
