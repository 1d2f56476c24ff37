/*
 * Reorders one list by the integer Data.Index stored in each item's meta data, and removes that
 * entry from the items that carried it. Items are scanned into two parallel arrays, item and sort
 * key, with sentinel keys marking nulls, negative indices and items without an index. Nulls and
 * negative indices are always dropped. Unindexed items are dropped or sent to the end depending on
 * the Omit input, and Array.Sort orders the rest by key. When the Nulls input is set, nulls are
 * then inserted so each item lands at the position its index names.
 */
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Extensions;
using Grasshopper2.UI;

namespace DataComponents.Tree
{
    [Author("ObleDor")]
    [IoId("00000000-FBF6-4EDC-871B-B0B4AFF2AD3F")]
    public sealed class DecodeIndex : Component
    {
        public DecodeIndex() : base(new Nomen("Decode Index", "Reorder items in a list based on their `Data.Index` meta data.", "Data", "List", 11, Rank.Normal))
        { }
        public DecodeIndex(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Items", "It", "List of items to be reordered.", Access.Twig);
            inputs.AddBoolean("Nulls", "Nl", "Insert nulls into index gaps.", Access.Item, Requirement.MustExist).Set(true);
            inputs.AddBoolean("Omit", "Om", "Omit items without `Data.Index` meta data.", Access.Item, Requirement.MustExist).Set(false);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("List", "Li", "List with restored ordering.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out ITwig list);
            access.GetItem<bool>(1, out bool nulls);
            access.GetItem<bool>(2, out bool omit);

            // indexes[i] is the sort key for pears[i]. Every withdrawal, trim and insert below is
            // applied to both arrays at the same position to keep them aligned.
            var pears = list.ToPearArray(ToArrayMethod.Always);
            var indexes = new int[pears.Length];
            var unique = new System.Collections.Generic.HashSet<int>();
            int max = 0;
            // Two sentinel keys below zero. Negative marks entries that are always dropped (null
            // items and negative indices), and missing marks items without an index.
            int negative = -1;
            int missing = -2;
            for (int i = 0; i < pears.Length; i++)
            {
                var pear = pears[i];
                var meta = Pear.TryMeta(pear);
                // A null entry is treated like a negative index and so never reaches the output as
                // itself. Gaps are refilled only by the null insertion step when Nulls is set.
                if (pear is null)
                {
                    indexes[i] = negative;
                    continue;
                }
                if (meta.IsNullOrEmpty())
                {
                    access.AddWarning("Missing Index", omit ? "An item lacks a meta data index and will be omitted from the output." : "An item lacks a meta data index and cannot be properly sorted.");
                    indexes[i] = missing;
                    continue;
                }

                int index = 0;
                if (meta.TryGet<int>(StandardNames.Data.Index, out index))
                {
                    if (index < 0)
                    {
                        indexes[i] = negative;
                        access.AddError("Invalid Index", "An item contains a negative index in its meta data.");
                    }
                    else
                    {
                        indexes[i] = index;
                        max = System.Math.Max(max, index);
                    }

                    if (!unique.Add(index))
                    {
                        access.AddWarning("Conflicting Indices", $"The index '{index}' appears more than once which means the ordering is ambiguous.");
                    }

                    // The index is stripped from the stored item's meta data, so output items
                    // carry no Data.Index entry. Items with a negative index are stripped too but
                    // are withdrawn later anyway.
                    pears[i] = Pear.WithMeta(pear, meta.Remove(StandardNames.Data.Index));
                    continue;
                }

                access.AddWarning("Missing Index", omit ? "An item lacks a meta data index and will be omitted from the output." : "An item lacks a meta data index and cannot be properly sorted.");
                indexes[i] = missing;
            }

            int omissions = 0;
            // Walks backwards so withdrawing entry i does not disturb entries still to be visited.
            // omissions counts how many entries must be trimmed from the end afterwards.
            for (int i = indexes.Length - 1; i >= 0; i--)
            {
                if (indexes[i] == negative)
                {
                    omissions++;
                    pears.Withdraw(i);
                    indexes.Withdraw(i);
                }
            }
            if (omit)
            {
                // Starts below the last omissions slots, the same slots trimmed off later, so
                // entries already withdrawn are not visited again.
                for (int i = indexes.Length - 1 - omissions; i >= 0; i--)
                {
                    if (indexes[i] == missing)
                    {
                        omissions++;
                        pears.Withdraw(i);
                        indexes.Withdraw(i);
                    }
                }
            }
            else
            {
                for (int i = 0; i < indexes.Length; i++)
                {
                    if (indexes[i] == missing)
                    {
                        // int.MaxValue sorts after every real index, so unindexed items end up at
                        // the tail of the sorted output.
                        indexes[i] = int.MaxValue;
                    }
                }
            }
            if (omissions > 0)
            {
                // Both arrays are cut by the same count from their ends, keeping them equal in
                // length for the keyed sort.
                pears = pears.RemoveRange(pears.Length - omissions, omissions);
                indexes = indexes.RemoveRange(indexes.Length - omissions, omissions);
            }
            // Sorts pears using indexes as keys. Array.Sort is not stable, so items sharing an
            // index, or unindexed items, have no guaranteed order among themselves.
            System.Array.Sort(indexes, pears);

            if (nulls)
            {
                // insert nulls
                for (int i = 0; i < pears.Length; i++)
                {
                    int index = indexes[i];
                    // Unindexed items sit at the tail after the sort, so reaching one means there
                    // are no more gaps to fill.
                    if (index == int.MaxValue)
                        break;
                    // Inserts one null per missing position before this item; pears.Length is
                    // reread each pass, so inserted slots are covered too. For keys 0, 2, 5 this
                    // inserts a null at 1 and two at 3 and 4, giving six entries with the items at
                    // 0, 2 and 5.
                    for (int j = i; j < index; j++)
                    {
                        indexes = indexes.Insert(j, negative);
                        pears = pears.Insert(j, (IPear)null);
                    }
                }
            }

            access.SetTwig(0, Garden.ITwigFromPears(pears));
        }
    }
}
