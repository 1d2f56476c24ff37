/*
 * Builds one meta data item from a twig of names and a twig of values, paired by position. Process
 * first checks that the two leaf counts match. It then skips pairs with a null on either side,
 * converts each value with MetaValue.TryCreate and collects the name-value tuples. Finally it
 * constructs and validates a MetaData from them. Invalid values raise errors and validation
 * problems raise warnings, but the loop carries on and the output is still set. Only a count
 * mismatch stops the component without output.
 */
using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.UI;
using System.Collections.Generic;

namespace MetaComponents.Create
{
    [Author("ObleDor")]
    [IoId("00000000-7C1E-42C8-8383-EF9C18FE5025")]
    public sealed class CreateMetaData : Component
    {
        /// <summary>
        /// Restores the component through the IReader handed to the base class.
        /// </summary>
        public CreateMetaData(IReader reader)
            : base(reader)
        {
        }

        public CreateMetaData()
            : base(new Nomen(
                "Create Meta Data",
                "Create meta data out of several uniquely named values.",
                "Data",
                "Meta",
                0,
                Rank.Normal))
        {
        }

        protected override void AddInputs(Grasshopper2.Components.InputAdder inputs)
        {
            inputs.AddMetaName(
                "Names",
                "Nm",
                "Meta data names. A name may only occur once per list.",
                Grasshopper2.Parameters.Access.Twig);
            inputs.AddGeneric(
                "Values",
                "Vl",
                "Meta data values, exactly one per name.",
                Grasshopper2.Parameters.Access.Twig);
        }

        protected override void AddOutputs(Grasshopper2.Components.OutputAdder outputs)
        {
            outputs.AddMetaData(
                "Meta Data",
                "Md",
                "Meta data containing all named values.");
        }

        protected override void Process(Grasshopper2.Components.IDataAccess access)
        {
            access.GetTwig(0, out Twig<MetaName> names);
            access.GetITwig(1, out ITwig values);

            // Pairing is by index, so the counts must be equal; for example, three names with two
            // values give an error and no output.
            if (names.LeafCount != values.LeafCount)
            {
                access.AddError("Names+Values mismatch.", "An equal amount of names and values is required.");
                return;
            }

            var all = new List<(MetaName Name, MetaValue Value)>(names.LeafCount);
            for (int i = 0; i < names.LeafCount; i++)
            {
                // Example: names a, b, c with values 1, null, 3 yield two entries and one warning,
                // and b is dropped.
                if (names.NullAt(i) || values.NullAt(i))
                {
                    access.AddWarning("Null data", "Some data was skipped because either the name or the value was null.");
                    continue;
                }

                if (MetaValue.TryCreate(values.ItemAt(i), out var item, out string everything))
                {
                    all.Add((names.ItemAt(i), item));
                    continue;
                }

                // The failed pair is left out, and the loop moves on to the next index.
                access.AddError("Invalid data", everything);
            }

            var md = new MetaData(all.ToArray());
            // Problems are reported only as warnings, and md is output either way.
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
