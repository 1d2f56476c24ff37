/*
 * Strips the meta data entries whose names match a single pattern, then outputs the reduced item
 * and the number of entries removed. Before each solution the component turns meta mixing off. It
 * also removes the matching input panel category, so the mixing setting is fixed rather than
 * chosen by the user. Items without meta data, and null or empty patterns, pass through unchanged
 * with a count of zero.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using Grasshopper2.UI.InputPanel;
using GrasshopperIO;

namespace MetaComponents.Extract
{
    [Author("ObleDor")]
    [IoId("00000000-4837-4927-814A-4E225CBC9137")]
    public sealed class RemoveMetaData : Component
    {
        public RemoveMetaData(IReader reader)
            : base(reader)
        {
        }

        public RemoveMetaData()
            : base(new Nomen(
                "Remove Meta Data",
                "Remove meta data from a data item.",
                "Data",
                "Meta",
                1,
                Rank.Normal))
        {
        }

        protected override void AddInputs(Grasshopper2.Components.InputAdder inputs)
        {
            inputs.AddGeneric(
                "Item",
                "It",
                "Item to remove meta data from.");
            ((Grasshopper2.Parameters.Parameter<string>)inputs.AddText(
                "Name Pattern",
                "Np",
                "Name pattern for removal.")).Set(new[] { "*" });
        }

        protected override void AddOutputs(Grasshopper2.Components.OutputAdder outputs)
        {
            outputs.AddGeneric(
                "Value",
                "Vl",
                "Value with the matching meta data removed.");
            outputs.AddInteger(
                "Count",
                "Nd",
                "Number of removed meta data values per item.");
        }

        public override void AppendToInputPanel(InputPanel panel)
        {
            base.AppendToInputPanel(panel);
            // The category is removed because BeforeProcess overrides whatever would be chosen
            // there.
            panel.RemoveCategory("Meta Data Mixing");
        }

        protected override void BeforeProcess(Solution solution)
        {
            // This is reapplied before every solution, so any stored value is replaced with None.
            Parameters.MetaMixingBehaviour = MixingBehaviour.None;
        }

        protected override void Process(Grasshopper2.Components.IDataAccess access)
        {
            access.GetIPear(0, out IPear data);
            access.GetItem(1, out string pattern);

            if (!Pear.HasMeta(data))
            {
                access.SetPear(0, data);
                access.SetItem(1, 0);
                return;
            }

            if (string.IsNullOrEmpty(pattern))
            {
                access.SetPear(0, data);
                access.SetItem(1, 0);
                return;
            }

            // Count is the size difference. For example, an item with 5 entries of which 2 match
            // ends with 3, so Count is 2.
            int original = data.Meta.Count;
            var stripped = data.Meta.RemovePattern(pattern);
            int result = stripped.Count;

            // WithMeta produces a pear carrying the stripped meta data, and it replaces data for
            // the output.
            data = Pear.WithMeta(data, stripped);

            access.SetPear(0, data);
            access.SetItem(1, original - result);
        }
    }
}
