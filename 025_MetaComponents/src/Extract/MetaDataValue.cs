/*
 * Looks up one named entry in an item's meta data and outputs the value it holds. Items without
 * meta data, and names with no entry, leave the output unset rather than raising an error.
 */
using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.UI;

namespace MetaComponents.Extract
{
    [Author("ObleDor")]
    [IoId("00000000-13A3-489F-82F9-59A5AA33D860")]
    public sealed class MetaDataValue : Component
    {
        public MetaDataValue(IReader reader)
            : base(reader)
        {
        }

        public MetaDataValue()
            : base(new Nomen(
                "Meta Data Value",
                "Find the value associated with a specific meta name.",
                "Data",
                "Meta",
                2))
        {
        }

        protected override void AddInputs(Grasshopper2.Components.InputAdder inputs)
        {
            inputs.AddGeneric(
                "Item",
                "It",
                "Item with associated meta data.");
            inputs.AddMetaName(
                "Meta Name",
                "Mn",
                "Name of the meta datum value to be searched for.");
        }

        protected override void AddOutputs(Grasshopper2.Components.OutputAdder outputs)
        {
            outputs.AddGeneric(
                "Meta Value",
                "Mv",
                "Value, if any, associated with the specified name.");
        }

        protected override void Process(Grasshopper2.Components.IDataAccess access)
        {
            MetaData meta = access.GetMeta(0);
            // When there is nothing to search, the name input is never read.
            if (meta.IsNullOrEmpty())
            {
                return;
            }

            access.GetItem(1, out MetaName name);

            // A name with no entry comes back as a value whose Type is None, which is what the
            // check below tests.
            MetaValue value = meta[name];
            if (value.Type != MetaType.None)
            {
                // IntendedData is output in place of the MetaValue wrapper.
                access.SetItem(0, value.IntendedData);
            }
        }
    }
}
