/*
 * Outputs the meta data attached to each incoming item as a regular value and discards the item
 * itself.
 */
using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.UI;

namespace MetaComponents.Extract
{
    [Author("ObleDor")]
    [IoId("00000000-4497-43B0-AF4E-D6E080ED7FDC")]
    public sealed class HarvestMetaData : Component
    {
        public HarvestMetaData(IReader reader)
            : base(reader)
        {
        }

        public HarvestMetaData()
            : base(new Nomen(
                "Harvest Meta Data",
                "Copy all meta data and turn it into regular data.",
                "Data",
                "Meta",
                1,
                Rank.Normal))
        {
        }

        protected override void AddInputs(Grasshopper2.Components.InputAdder inputs)
        {
            // The input must exist before the component runs.
            inputs.AddGeneric(
                "Data",
                "Dt",
                "Items with meta data to harvest.",
                requirement: Grasshopper2.Parameters.Requirement.MustExist);
        }

        protected override void AddOutputs(Grasshopper2.Components.OutputAdder outputs)
        {
            outputs.AddMetaData(
                "Meta Data",
                "Md",
                "Meta data for each value in the input.");
        }

        protected override void Process(Grasshopper2.Components.IDataAccess access)
        {
            // The input is read as an untyped pear because only its Meta property is needed,
            // whatever the item type.
            access.GetIPear(0, out IPear data);

            // For a null pear, the null-conditional yields null, and that null is what gets set.
            // Otherwise the item's MetaData is output as it stands.
            access.SetItem(0, data?.Meta);
        }
    }
}
