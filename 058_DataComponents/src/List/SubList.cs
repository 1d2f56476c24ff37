/*
 * Returns the part of a list between two indices, including both ends. The indices are resolved
 * against the list length and must each fall within 0 to length minus one, otherwise an error is
 * reported and nothing is output. When the first index is larger than the second, the two are
 * swapped and the result is reversed. For example, a list of four items with indices 3 and 1 gives
 * items 3, 2 and 1 in that order.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using System;
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.UI;

namespace DataComponents.List
{
    [IoId("00000000-c203-4d68-8234-e73b27c25ff4")]
    [Author("ObleDor")]
    public sealed class SubList : Component
    {
        public SubList() : base(new Nomen("Sub List", "Extract from a list a section bounded by indices.", "Data", "List", 2, Rank.Vital)) { }
        public SubList(IReader reader) : base(reader) { }


        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("List", "Li", "List to copy from.", access: Access.Twig).Set(["Apricot", "Banana", "Cherry", "Dewberry"]);

            inputs.AddIndex("First Index", "Ia", "Index of the first value in the resulting sub list.", access: Access.Item).Set(0);
            inputs.AddIndex("Second Index", "Ib", "Index of the last value in the resulting sub list.", access: Access.Item).Set(1);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Sub List", "Li", "The portion of the original list between, and including, the bounding indices.", Access.Twig);
        }


        protected override void Process(IDataAccess access)
        {
            // Collecting
            access.GetITwig(0, out var iter);
            // For an empty list n is 0, so any index fails the upper-bound check.
            int n = iter.LeafCount;

            access.GetIndex(1, n, out var n1);
            access.GetIndex(2, n, out var n2);


            // Checking
            bool fail = false;
            if (n1 < 0)
            {
                var input = Parameters.Input(1);
                access.AddError(CommonMessages.IndexTooLowText(input), CommonMessages.IndexTooLowInfo(input), CommonMessages.IndexingActions(input));

                fail = true;
            }
            else if (n1 >= n)
            {
                var input = Parameters.Input(1);
                access.AddError(CommonMessages.IndexTooHighText(input), CommonMessages.IndexTooHighInfo(input), CommonMessages.IndexingActions(input));

                fail = true;
            }

            if (n2 < 0)
            {
                var input = Parameters.Input(2);
                access.AddError(CommonMessages.IndexTooLowText(input), CommonMessages.IndexTooLowInfo(input), CommonMessages.IndexingActions(input));

                fail = true;
            }
            else if (n2 >= n)
            {
                var input = Parameters.Input(2);
                access.AddError(CommonMessages.IndexTooHighText(input), CommonMessages.IndexTooHighInfo(input), CommonMessages.IndexingActions(input));

                fail = true;
            }

            if (fail)
                return;


            // Processing
            bool reversed = n1 > n2;
            // After the swap n1 is not greater than n2, which the trimming below depends on.
            if (reversed)
            {
                Maths.Swap(ref n1, ref n2);
                access.AddWarning("Descending sub-list indices.", "The first index is larger than the second, meaning the output list will have its order reversed.");
            }

            // offset is the last valid index. For a four-item list it is 3.
            int offset = n - 1;

            // The tail is cut first so that n1 still points at the same item when the head is cut.
            // With indices 0 and 1 on four items, RemoveRange(2, 2) leaves Apricot and Banana.
            if (n2 < offset)
                iter = iter.RemoveRange(n2 + 1, offset - n2);
            // The n1 items before the first index are removed. With indices 1 and 3, this drops
            // only the first item.
            if (n1 > 0)
                iter = iter.RemoveRange(0, n1);

            // The reverse runs after trimming, so with swapped indices 3 and 1 the kept Banana,
            // Cherry, Dewberry comes out as Dewberry, Cherry, Banana.
            if (reversed)
                iter = iter.Reverse();


            // Setting
            access.SetTwig(0, iter);
        }
    }
}
