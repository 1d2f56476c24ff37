/*
 * Builds a list of a requested length by laying whole copies of the input list end to end, then
 * settling the leftover with the chosen rule. An empty input list and a negative length are
 * reported as errors. A length of zero returns without setting any output.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace DataComponents.List
{
    [Author("ObleDor")]
    [IoId("00000000-b5e0-46d4-b681-f7ab61e9f8a9")]
    [Obsolete]
    public sealed class RepeatList : Component
    {
        public RepeatList() : base(new Nomen(
            "Repeat List", "Repeat a list until a given new length is reached.", "Data", "List", 1, Rank.Normal))
        {
        }

        public RepeatList(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("List", "Li", "List to repeat.", Access.Twig).Set("Lemon", "Orange", "Kumquat");
            inputs.AddInteger("Target Length", "Ln", "Target length of repeated list.", new UiInteger(8, 1, 1000));
            inputs.AddEnum("Rule", "Ru", "Repeating rule.", RepeatRule.Exact);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Result", "Li", "Repeated list.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0,out var itemsTwig);
            access.GetItem(1, out int targetLen);
            access.GetItem(2, out RepeatRule rule);

            if (itemsTwig.LeafCount == 0)
            {
                access.AddError("Empty list.", $"The '{access.NameIn(0)}' input contains an empty list, which cannot be repeated.");
                return;
            }

            if (targetLen < 0)
            {
                access.AddError("Negative target length", $"The '{access.NameIn(1)}' input contains a negative length, which is meaningless.");
                return;
            }
            else if (targetLen == 0) { return; }

            // The pears are taken as an array so that Slice can cut out the partial copy.
            var items = itemsTwig.ToPearArray(ToArrayMethod.Always);
            var result = new List<IPear>();

            // Whole copies are added while they still fit; the first copy that would overshoot
            // hands control to the rule.
            while (true)
            {
                if (result.Count + items.Length <= targetLen)
                {
                    result.AddRange(items);
                    continue;
                }

                // E.g. three items and length 8: two copies give 6, Exact then adds the first two
                // items for 8, StopShort keeps 6, and OverStep adds a full copy for 9. With length
                // 6 all three rules give 6, since the count already matches.
                switch (rule)
                {
                    case RepeatRule.Exact:
                        result.AddRange(items.Slice(0, targetLen - result.Count));
                        access.SetTwig(0, Garden.ITwigFromPears(result));
                        break;
                    case RepeatRule.StopShort:
                        access.SetTwig(0, Garden.ITwigFromPears(result));
                        break;
                    case RepeatRule.OverStep:
                        if (result.Count < targetLen)
                            result.AddRange(items);
                        access.SetTwig(0, Garden.ITwigFromPears(result));
                        break;
                    default: continue;
                }

                // Leaves the loop once a rule has set the output.
                break;
            }
        }
    }
}
