/*
 * Pairs each item of a list with the item a fixed distance away. For every i it reads the list at
 * i plus the first offset and at i plus the second offset. It keeps a pair only when both
 * positions fall inside the list. Both outputs therefore have equal length, and items at the same
 * index form a pair. If an offset's magnitude reaches the list length, or if the offsets leave no
 * pair, a warning is raised and no output is set.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Collections;

namespace DataComponents.Order
{
    [IoId("00000000-1759-4ac1-9bb2-a51b483f567e")]
    [Author("ObleDor")]
    public sealed class OffsetPairs : Component
    {
        public OffsetPairs()
          : base(new Nomen("Offset Pairs", "Pair up items in a given list based on an index offset.", "Data", "Order", 6, Rank.Vital))
        { }

        public OffsetPairs(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("List", "Li", "List whose items to pair up.", Access.Twig, Requirement.MustExist).Set("Apricot", "Banana", "Cherry", "Dewberry", "Eggplant", "Kumquat", "Lemon");
            inputs.AddInteger("First Offset", "F1", "Offset of primary items. Positive offsets remove the leading items, while negative offsets remove the trailing items.", Access.Item, Requirement.MustExist).Set(0);
            inputs.AddInteger("Second Offset", "F2", "Offset of secondary items. Positive offsets remove the leading items, while negative offsets remove the trailing items.", Access.Item, Requirement.MustExist).Set(1);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Primary Items", "L1", "List containing the primary elements of all pairs.", Access.Twig);
            outputs.AddGeneric("Secondary Items", "L2", "List containing the secondary elements of all pairs.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out ITwig list);
            access.GetItem(1, out int offset1);
            access.GetItem(2, out int offset2);

            // With both offsets zero, every item would pair with itself, so the input goes to both
            // outputs unchanged.
            if (offset1 == 0 && offset2 == 0)
            {
                access.SetTwig(0, list);
                access.SetTwig(1, list);
                return;
            }

            int n = list.LeafCount;

            // An empty list always ends here unless both offsets are zero, since any absolute
            // offset is at least zero.
            if (Math.Abs(offset1) >= n)
            {
                access.AddWarning("Extreme Offset", $"The first offset is bigger than the length of the list.");
                return;
            }

            if (Math.Abs(offset2) >= n)
            {
                access.AddWarning("Extreme Offset", $"The second offset is bigger than the length of the list.");
                return;
            }

            var twigA = new List<IPear>();
            var twigB = new List<IPear>();

            // With the default seven items and offsets 0 and 1, i from 0 to 5 gives pairs (0,1) to
            // (5,6), and i = 6 is skipped because its secondary index is 7. A first offset of -2
            // instead skips i = 0 and 1, so items 5 and 6 never appear as primaries.
            for (int i = 0; i < list.LeafCount; i++)
            {
                int index1 = offset1 + i;
                int index2 = offset2 + i;

                if (index1 < 0 || index1 >= list.LeafCount) continue;
                if (index2 < 0 || index2 >= list.LeafCount) continue;

                twigA.Add(list[index1]);
                twigB.Add(list[index2]);
            }

            // Offsets can each pass the checks above yet have no overlap. For example, 4 and -4 on
            // seven items would need i below 3 and at least 4 at the same time.
            if (twigA.Count == 0)
            {
                access.AddWarning("Extreme Offsets", $"The combined offsets exceed the length of the list.");
                return;
            }

            access.SetTwig(0, Garden.ITwigFromPears(twigA));
            access.SetTwig(1, Garden.ITwigFromPears(twigB));
        }
    }
}
