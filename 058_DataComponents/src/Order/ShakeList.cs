/*
 * Shuffles a list with bounded randomness. Each position draws a random sort key from a window
 * around itself. The original indices are then sorted by those keys, and that index order both
 * rearranges the list and is output as the index map. Vigour sets the window radius as a fraction
 * of the list length, so small values only move items among near neighbours.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using GrasshopperIO;
using System.Linq;

namespace DataComponents.Order
{
    [IoId("00000000-7df0-4022-af8a-09443e76dec6")]
    [Author("ObleDor")]
    public sealed class ShakeList : Component
    {
        public ShakeList() 
          : base(new Nomen("Shake", "Randomly shuffle the order of items in a list.", "Data", "Order", 3, Rank.Obscure))
        { }

        public ShakeList(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("List", "Li", "List to shake.", Access.Twig, Requirement.MustExist).Set(1.ArrayTo(21).Convert<int, object>(i => i));
            inputs.AddNumber("Vigour", "Vg", "Shaking vigour. Zero means no shuffling at all, one equals total randomisation.",
            new UiNumber(2, 1m, 0m, 1m), Access.Item, Requirement.MustExist);
            inputs.AddRandom("Random engine used for shaking.");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Result", "Li", "Shaken list.", Access.Twig);
            outputs.AddInteger("Index Map", "Mp", "Index map containing the changes applied to the list.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out ITwig list);
            access.GetItem(1, out double vigour);
            access.GetItem(2, out RandomEngine random);

            // A list of fewer than two items cannot change order. Such lists, and any non-positive
            // vigour, return the input with an identity index map.
            if (list.LeafCount < 2 || vigour <= 0)
            {
                access.SetTwig(0, list);
                access.SetTwig(1, 0.ArrayTo(list.LeafCount));
                return;
            }

            int[] shuffle = 0.ArrayTo(list.LeafCount);
            int[] keys    = new int[shuffle.Length];

            // For 10 items and vigour 0.2 the radius is 2. The item at index 5 then draws a key
            // from roughly indices 3 to 7, so it cannot move far. Vigour 1 widens the window to
            // the whole list, and the window is clamped at both ends.
            int radius = ((int)Math.Round(list.LeafCount * vigour)).Clip(0, list.LeafCount);

            var mt = random.CreateInstance();

            for (int i = 0; i < shuffle.Length; i++)
            {
                int min = Math.Max(i - radius, 0);
                int max = Math.Min(i + radius, shuffle.Length);

                // This only happens when the radius rounds to zero, for example 4 items at vigour
                // 0.1. Each key then equals its own index.
                if (min == max)
                    keys[i] = min;
                else
                    keys[i] = mt.Next(min, max);
            }

            // Sorting shuffle by keys leaves shuffle holding the original indices in their new
            // order. Equal keys may end up in any order.
            Array.Sort(keys, shuffle);

            IndexMap mapping = new IndexMap(shuffle);

            access.SetTwig(0, list.Map(mapping));
            access.SetTwig(1, shuffle);
        }
    }
}
