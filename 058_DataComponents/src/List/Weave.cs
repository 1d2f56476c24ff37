/*
 * Builds one list by reading a pattern of list numbers again and again, where each pattern entry
 * takes the next unread item from the input list it names. Inputs 0 and 1 are the pattern and the
 * stopping rule, and every input from index 2 on is a list that the user can add or remove. Each
 * round goes through the whole pattern once. A null or out-of-range entry yields nothing. Under
 * PaddedList, a slot that yields nothing becomes null. Under ShortestList, a round in which any
 * list runs out is dropped and the weave stops. The weave always ends after a round in which no
 * list yields an item.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Undo;
using Grasshopper2.UI;
using GrasshopperIO;
using System.Collections.Generic;

namespace DataComponents.List
{
    [IoId("00000000-1d5c-45f3-aeef-96c2e52c4526")]
    [Author("ObleDor")]
    public sealed class Weave : Component
    {
        public Weave() : base(new Nomen("Weave", "Weave a list by interspersing values from two or more input lists in a particular repeating pattern.", "Data", "Filter", 1, Rank.Vital)) { }
        public Weave(IReader reader) : base(reader) { }


        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddInteger("Pattern", "Pt", "Weaving pattern. Each integer in this pattern specifies from which input list the next item is picked.", access: Access.Twig).Set([0, 0, 1]);

            inputs.AddEnum<WeaveStoppingRule>("Rule", "Ru", "Rule for stopping the weave.", WeaveStoppingRule.PaddedList);

            inputs.AddGeneric("", "", "", access: Access.Twig, requirement: Requirement.MustExist).Set(["Apricot", "Banana", "Cherry", "Dewberry"]);
            inputs.AddGeneric("", "", "", access: Access.Twig, requirement: Requirement.MustExist).Set(["Lemon", "Lime"]);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("List", "Li", "List of woven items.", Access.Twig);
        }


        /// <summary>
        /// Only inputs after the pattern and the rule may be created, so new inputs are always data
        /// lists.
        /// </summary>
        public override bool CanCreateParameter(Side side, int index) => side is Side.Input && index > 1;
        public override bool CanRemoveParameter(Side side, int index)
        {
            // With fewer than four inputs there are only two lists, and removing one is refused,
            // so at least two lists always remain.
            if (Parameters.InputCount < 4)
                return false;

            return side is Side.Input && index > 1;
        }
        public override void DoCreateParameter(Side side, int index, ActionList undo)
        {
            if (side is Side.Input && index > 1)
                Parameters.AddInput(new GenericParameter(Nomen.Empty, access: Access.Twig), index, undo);
        }
        /// <summary>
        /// Each list is named after the pattern integer that picks it, so input 2 becomes List 0
        /// (L0) and input 3 becomes List 1 (L1).
        /// </summary>
        public override void VariableParameterMaintenance()
        {
            for (int i = 2; i < Parameters.InputCount; i++)
            {
                var param = Parameters.Input(i);
                param.Requirement = Requirement.MustExist;
                param.ModifyNameAndInfo($"List {i - 2}", $"Input list associated with pattern integer {i - 2}.");
                param.FallbackName = $"L{i - 2}";
            }
        }


        protected override void Process(IDataAccess access)
        {
            // Collect
            access.GetTwig(0, out Twig<int> pattern);
            access.GetItem(1, out WeaveStoppingRule stoppingRule);

            // Input i lands at position i - 2, so a pattern value indexes this array directly.
            var inputLists = new ITwig[access.CountIn - 2];
            for (int i = 2; i < access.CountIn; i++)
            {
                access.GetITwig(i, out var twig);
                inputLists[i - 2] = twig;
            }


            // Check
            var indices = new int[inputLists.Length];

            // If no non-null pattern entry names an existing list, every round would be dry and
            // the output empty. That case is reported as an error instead. The cursor array above
            // holds the next unread index for each list.
            bool valid_index_found = false;
            foreach (int index in pattern.NonNullItems)
            {
                if (index >= 0 && index < inputLists.Length)
                {
                    valid_index_found = true;
                    break;
                }
            }
            if (!valid_index_found)
            {
                access.AddError("Invalid pattern", $"The '{access.NameIn(0)}' input must contain at least one index within the range [{0} to {inputLists.Length - 1}].");

                return;
            }


            // Build
            var result = new List<IPear?>();
            // Take pattern [0, 1] with lists [A, B, C] and [X]. Round 1 gives A, X. Rounds 2 and 3
            // find the second list used up. PaddedList produces A, X, B, null, C, null.
            // ShortestList stops at round 2 and produces only A, X. Any other rule drops the gaps
            // and produces A, X, B, C.
            while (true)
            {
                var pattern_results = new List<IPear?>(pattern.LeafCount);

                bool any_dry = false;
                bool any_wet = false;
                for (int i = 0; i < pattern.LeafCount; i++)
                {
                    IPear? value = null;
                    bool is_null = true;

                    if (!pattern.NullAt(i))
                    {
                        int pos = pattern.ItemAt(i);
                        if (pos >= 0 && pos < inputLists.Length)
                        {
                            var current_list = inputLists[pos];
                            int current_state = indices[pos];
                            // The cursor moves forward even after the list is used up. That does
                            // no harm, because it is only compared against LeafCount.
                            indices[pos]++;

                            if (current_state >= current_list.LeafCount)
                                any_dry = true;
                            else
                            {
                                any_wet = true;
                                is_null = false;
                                value = current_list[current_state];
                            }
                        }
                    }

                    // Under any rule other than PaddedList, empty slots are left out, so the
                    // rounds can differ in length.
                    if (!is_null || stoppingRule is WeaveStoppingRule.PaddedList)
                        pattern_results.Add(value);
                }

                // On break the current round's items are discarded, so a round that ends the weave
                // adds nothing to the result.
                if (!any_wet || ((any_dry && stoppingRule is WeaveStoppingRule.ShortestList)))
                    break;
                result.AddRange(pattern_results);
            }


            // Assign
            access.SetTwig(0, Garden.ITwigFromPears(result));
        }
    }
}
