/*
 * Wraps a single name and a single value into a meta data item with one entry. The value is read
 * as an untyped pear so that its wrapped item can be converted by MetaValue.TryCreate. A failed
 * conversion is an error and leaves the output empty. Validation problems on the resulting
 * MetaData are only warnings.
 */
using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.UI;

namespace MetaComponents.Create
{
    [Author("ObleDor")]
    [IoId("00000000-99D5-41E2-977C-791930E6B776")]
    public sealed class CreateMetaDatum : Component
    {
        public CreateMetaDatum(IReader reader)
            : base(reader)
        {
        }

        public CreateMetaDatum()
            : base(new Nomen(
                "Create Meta Datum",
                "Create a meta datum out of a single named value.",
                "Data",
                "Meta",
                0,
                Rank.Normal))
        {
        }

        protected override void AddInputs(Grasshopper2.Components.InputAdder inputs)
        {
            inputs.AddMetaName(
                "Name",
                "Nm",
                "Meta data name.");
            inputs.AddGeneric(
                "Value",
                "Vl",
                "Meta data value.");
        }

        protected override void AddOutputs(Grasshopper2.Components.OutputAdder outputs)
        {
            outputs.AddMetaData(
                "Meta Datum",
                "Md",
                "Meta datum containing a single named value.");
        }

        protected override void Process(Grasshopper2.Components.IDataAccess access)
        {
            access.GetItem(0, out MetaName name);
            // The value is read untyped because the input is generic and TryCreate takes the
            // wrapped object.
            access.GetIPear(1, out IPear wrapped);
            // The message from TryCreate becomes the error text, and returning here leaves the
            // output unset.
            if (!MetaValue.TryCreate(wrapped.Item, out var value, out string everything))
            {
                access.AddError("Invalid data", everything);
                return;
            }

            var md = new MetaData(new[] { (name, value) });
            // The output is set even when validation reports problems.
            if (!MetaData.Validate(md, out string[] problems))
            {
                foreach (string problem in problems)
                {
                    access.AddWarning("Invalid meta data.", problem);
                }
            }

            access.SetItem(0, md);
        }
    }
}
