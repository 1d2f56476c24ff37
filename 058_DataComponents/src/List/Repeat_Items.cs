/*
 * Repeats a list's items a given number of times. RepeatItems lays them out either as whole-list
 * copies or item by item, depending on a boolean input. RepeatItems_Obsolete always repeats item
 * by item. Both return an empty twig for zero repetitions and pass the input straight through for
 * one. Both refuse results above one billion items before allocating anything.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.List
{
    [Author("ObleDor")]
    [IoId("00000000-6c92-4555-937e-e9fb759b5e4b")]
    public sealed class RepeatItems : Component
    {
        public RepeatItems() : base(new Nomen(
            "Repeat Items", "Repeat the items in a list a fixed number of times.", "Data", "List", 1))
        {
        }

        public RepeatItems(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Items", "It", "Items to repeat.", Access.Twig).Set("Lemon", "Orange", "Kumquat");
            inputs.AddInteger("Repetitions", "Re", "Number of times to repeat each item.", new UiInteger(2, 1, 25));
            inputs.AddBoolean("Repeat List", "Rl", "If true, the list as a whole is repeated, keeping the ordering of items mostly intact.", Access.Item).Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Result", "Li", "List with repeated items.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out var items);
            access.GetItem(1, out int repeats);
            access.GetItem(2, out bool bRepeatList);

            // RectifyDomain is given the range 0 to 1,000,000,000 for the repetition count, before
            // the special cases below.
            access.RectifyDomain(ref repeats, (0,1000000000), "repetitions");
            if (repeats == 0)
            {
                access.SetTwig(0,Garden.ITwigEmpty());
                return;
            }

            // One repetition returns the input twig itself.
            if (repeats == 1)
            {
                access.SetTwig(0, items);
                return;
            }

            // Multiplying as long keeps the product exact. One billion repetitions of three items
            // is three billion, past the int range, and is caught by the limit below instead of
            // overflowing.
            var count = (long)repeats * (long)items.LeafCount;
            if (count > 1000000000L)
            {
                access.AddError("Excessive Input", "That's just too many repetitions man.");
                return;
            }

            var arr = items.ToPearArray(ToArrayMethod.Always);
            // Past the limit check, count fits an int, so every offset i * arr.Length below stays
            // in range.
            var list = new IPear[count];

            // List mode copies the whole array once per repetition: Lemon, Orange, Kumquat with 2
            // repetitions gives Lemon, Orange, Kumquat, Lemon, Orange, Kumquat.
            if (bRepeatList)
            {
                for (var i = 0; i < repeats; i++)
                    Array.Copy(arr, 0, list, i * arr.Length, arr.Length);
            }
            else
            {
                // Item mode writes each item repeats times in a row, giving Lemon, Lemon, Orange,
                // Orange, Kumquat, Kumquat; k visits every slot exactly once.
                var k = 0;
                for (var i = 0; i < arr.Length; i++)
                {
                    for (var j = 0; j < repeats; j++)
                        list[k++] = arr[i];
                }
            }

            access.SetTwig(0, Garden.ITwigFromPears(list));
        }
    }

    /// <summary>
    /// Same as RepeatItems without the Repeat List input, so its order is always item by item.
    /// </summary>
    [System.Obsolete]
    [Author("ObleDor")]
    [IoId("00000000-53a0-44f1-b6e2-72ad94568855")]
    public sealed class RepeatItems_Obsolete : Component
    {
        public RepeatItems_Obsolete() : base(new Nomen(
            "Repeat Items", "Repeat the items in a list a fixed number of times.", "Data", "List", 1, Rank.Normal))
        {
        }

        public RepeatItems_Obsolete(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Items", "It", "Items to repeat.", Access.Twig).Set("Lemon", "Orange", "Kumquat");
            inputs.AddInteger("Repetitions", "Re", "Number of times to repeat each item.", new UiInteger(2, 1, 25));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Result", "Li", "List with repeated items.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out var items);
            access.GetItem(1, out int repeats);

            access.RectifyDomain(ref repeats, (0, 1000000000), "repetitions");
            if (repeats == 0)
            {
                access.SetTwig(0, Garden.ITwigEmpty());
                return;
            }

            if (repeats == 1)
            {
                access.SetTwig(0, items);
                return;
            }

            var count = (long)repeats * (long)items.LeafCount;
            if (count > 1000000000L)
            {
                access.AddError("Excessive Input", "That's just too many repetitions man.");
                return;
            }

            var arr = items.ToPearArray(ToArrayMethod.Always);
            var list = new IPear[count];

            {
                var k = 0;
                for (var i = 0; i < arr.Length; i++)
                {
                    for (var j = 0; j < repeats; j++)
                        list[k++] = arr[i];
                }
            }

            access.SetTwig(0, Garden.ITwigFromPears(list));
        }
    }
}
