/*
 * Repeats items of a list following a parallel list of counts, where count i applies to item i.
 * Null and zero counts skip their item. Negative counts raise a warning and are skipped. If there
 * are more counts than items, a warning is raised and the loop stops, and items beyond the end of
 * the pattern are never output. With the defaults (Lemon, Lime, Orange, Kumquat and counts 1, 2,
 * 3, 4) the result has 10 items: one Lemon, two Limes, three Oranges and four Kumquats.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using System.Collections.Generic;

namespace DataComponents.List
{
    [IoId("00000000-698a-4508-8bd3-729073ce6982")]
    [Author("ObleDor")]
    public sealed class StackItems : Component
    {
        public StackItems() : base(new Nomen("Stack Items", "Duplicate items in a list a given a number of times.", "Data", "List", 1, Rank.Vital)) { }
        public StackItems(IReader reader) : base(reader) { }


        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Items", "It", "Items to repeat.", access: Access.Twig).Set(["Lemon", "Lime", "Orange", "Kumquat"]);

            inputs.AddInteger("Stacking Pattern", "Pt", "Number of times to repeat each item.", access: Access.Twig).Set([1, 2, 3, 4]);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Result", "Li", "Stacked list.", Access.Twig);
        }


        protected override void Process(IDataAccess access)
        {
            // Collect
            access.GetITwig(0, out var items);

            access.GetTwig(1, out Twig<int> pattern);


            // Build
            var result = new List<IPear>();
            for (int i = 0; i < pattern.LeafCount; i++)
            {
                // A skipped entry still uses up index i, so later counts stay paired with their
                // own items.
                if (pattern.NullAt(i))
                    continue;

                var value = pattern.ItemAt(i);

                if (value < 0)
                {
                    access.AddWarning("Negative pattern element.", $"The '{access.NameIn(1)}' input contains a negative repetition length, which is meaningless.");
                    continue;
                }
                if (value == 0)
                    continue;

                // This check comes after the null, negative and zero checks, so trailing entries
                // that would add nothing do not trigger the length warning.
                if (i >= items.LeafCount)
                {
                    access.AddWarning("Excessive pattern length", $"The '{access.NameIn(1)}' input contains more stacking instructions than the '{access.NameIn(0)}' input contains values.");
                    // Every later entry would also be out of range, so the loop stops here.
                    break;
                }

                var current_item = items[i];
                for (int j = 0; j < value; j++)
                    result.Add(current_item);
            }


            // Assign
            access.SetTwig(0, Garden.ITwigFromPears(result));
        }
    }
}
