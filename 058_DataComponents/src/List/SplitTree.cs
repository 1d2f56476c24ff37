/*
 * Splits the leaves of an input tree into a positive and a negative tree, based on text rules that
 * can test a leaf's path, its index or both. Each non-null rule string is parsed with
 * SiteRule.TryParse. The rules that parse are kept, along with two flags that record whether any
 * rule tests paths and whether any tests item indices. Those flags pick one of three passes. A
 * mixed pass tests every path and index pair, a path-only pass routes whole twigs, and an
 * index-only pass reuses one match table for every twig. A leaf or twig is positive when at least
 * one rule matches it. With Insert Nulls on, the other output gets a null in the same slot, so
 * both outputs keep the input's index layout.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using System.Collections.Generic;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Types.Colour;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Data.Rules;

namespace DataComponents.List
{
    [IoId("00000000-49ab-43b6-bd0a-2788c0b99feb")]
    [Author("ObleDor")]
    public sealed class SplitTree : Component
    {
        public SplitTree() : base(new Nomen("Split Tree", "Separate all items in a tree based on whether or not they pass path or index rules.", "Data", "Tree", 30, Rank.Vital)) { }
        public SplitTree(IReader reader) : base(reader) { }


        protected override void AddInputs(InputAdder inputs)
        {
            // Storage
            var exampleData = Garden.TreeFromArrays<string>(
                new string[][]
                {
                    new string[] { "Apricot", "Banana", "Cherry", "Dewberry", "Eggplant" },
                    new string[] { "Kumquat", "Lemon", "Lime", "Orange", "Pear" },
                    new string[] { "Appel, Karel", "Bosch, Hieronymus", "Corneille", "Dyck, Anthony van", "Escher, Maurits", "Fabritius, Carel" }
                }
            );

            // Inputs
            inputs.AddGeneric("Tree", "Tr", "Tree to split.");
            // The three-branch example tree becomes the default data of the Tree input.
            inputs[0].PersistentDataWeak = exampleData;

            // This default text is a rule string, parsed in Process by SiteRule.TryParse.
            inputs.AddText("Splitting Rules", "Rs", "Splitting rules to apply to all items in the tree.").Set("{0 or 1}[0, 2, ...]");

            // The flag is read once per solution, so it applies to every branch of the tree.
            inputs.AddBoolean("Insert Nulls", "Nu", "Insert nulls whenever an item is assigned to the other output.", access: Access.Item).Set(true);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            // Outputs
            outputs.AddGeneric("Positive", "Ps", "All items in the tree which match at least one splitting pattern.");
            outputs.AddGeneric("Negative", "Ng", "All items in the tree which match none of the splitting patterns.");

            // The two outputs are given different colours so the matching and non-matching results
            // can be told apart on the canvas.
            outputs[0].ColourOverride = Colour.FromEto(OpenColor.Lime8);
            outputs[1].ColourOverride = Colour.FromEto(OpenColor.Red8);
        }


        protected override void Process(IDataAccess access)
        {
            // Collect
            access.GetITree(0, out ITree inTree);
            access.GetTree(1, out Tree<string> ruleTree);
            access.GetItem(2, out bool insert_nulls);


            // Build
            var rules = new List<SiteRule>();
            // These are OR-ed over all kept rules, so a single rule that tests paths is enough to
            // enable path matching for the whole solution.
            bool has_any_item_rules = false;
            bool has_any_path_rules = false;
            // TryParse overwrites log on every rule, so each message belongs only to the rule just
            // parsed.
            string log = null;
            foreach (string rule in ruleTree.NonNullItems)
            {
                var site_rule = SiteRule.TryParse(rule, out log);
                // A non-blank log with a null result is an error and the rule is dropped. A
                // non-blank log with a parsed rule is only a warning, and the rule is still used.
                if (!string.IsNullOrWhiteSpace(log))
                {
                    if (site_rule is null)
                        access.AddError("Invalid Notation", log);
                    else
                        access.AddWarning("Flawed Notation", log);
                }

                if (site_rule is not null)
                {
                    rules.Add(site_rule);
                    has_any_item_rules |= site_rule.HasItemRule;
                    has_any_path_rules |= site_rule.HasPathRules;
                }
            }

            var pos_paths = new List<Path>();
            var neg_paths = new List<Path>();
            var pos_twigs = new List<ITwig>();
            var neg_twigs = new List<ITwig>();

            // When paths and indices are both involved, a single rule may test both at once, so
            // every leaf has to be checked with its own path and index.
            if (has_any_path_rules && has_any_item_rules)
            {
                for (int i = 0; i < inTree.PathCount; i++)
                {
                    var path = inTree.Paths[i];
                    var twig = inTree.Twigs[i];
                    // Both lists are sized to the twig, which is exact for each list when nulls
                    // are inserted, because then every leaf adds an entry to both lists.
                    var pos_pears = new List<IPear?>(twig.LeafCount);
                    var neg_pears = new List<IPear?>(twig.LeafCount);

                    for (int j = 0; j < twig.LeafCount; j++)
                    {
                        // For example, take twig [a, b, c] where only index 1 matches. With nulls
                        // inserted, positive gets [null, b, null] and negative gets [a, null, c].
                        // Without nulls, positive gets [b] and negative gets [a, c].
                        if (SiteMatches(path, j))
                        {
                            pos_pears.Add(twig[j]);
                            if (insert_nulls)
                                neg_pears.Add(null);
                        }
                        else
                        {
                            neg_pears.Add(twig[j]);
                            if (insert_nulls)
                                pos_pears.Add(null);
                        }
                    }

                    // A branch is written only if it has entries, so an empty input twig is left
                    // out of both outputs in this pass.
                    if (pos_pears.Count > 0)
                    {
                        pos_paths.Add(path);
                        pos_twigs.Add(Garden.ITwigFromPears(pos_pears));
                    }
                    if (neg_pears.Count > 0)
                    {
                        neg_paths.Add(path);
                        neg_twigs.Add(Garden.ITwigFromPears(neg_pears));
                    }
                }
            }
            else if (has_any_path_rules)
            {
                for (int i = 0; i < inTree.PathCount; i++)
                {
                    var path = inTree.Paths[i];
                    var twig = inTree.Twigs[i];

                    if (PathMatches(path))
                    {
                        pos_paths.Add(path);
                        pos_twigs.Add(twig);
                        if (insert_nulls)
                        {
                            neg_paths.Add(path);
                            // The null twig takes the source twig's constraint and leaf count, so
                            // the same path holds aligned indices in both outputs.
                            neg_twigs.Add(Garden.ITwigNulls(twig.Constraint, twig.LeafCount));
                        }
                    }
                    else
                    {
                        neg_paths.Add(path);
                        neg_twigs.Add(twig);
                        if (insert_nulls)
                        {
                            pos_paths.Add(path);
                            pos_twigs.Add(Garden.ITwigNulls(twig.Constraint, twig.LeafCount));
                        }
                    }
                }
            }
            else if (has_any_item_rules)
            {
                // Item-only rules here never look at the path, so the match result for each index
                // is computed once and shared by all branches. With a longest length of 5, that
                // means five ItemMatches calls in total.
                bool[] indexStatus = new bool[inTree.Twigs.LongestLength];
                for(int i = 0; i < indexStatus.Length; i++)
                    indexStatus[i] = ItemMatches(i);

                for (int i = 0; i < inTree.PathCount; i++)
                {
                    var path = inTree.Paths[i];
                    var twig = inTree.Twigs[i];
                    var pos_pears = new List<IPear?>(twig.LeafCount);
                    var neg_pears = new List<IPear?>(twig.LeafCount);

                    for (int j = 0; j < twig.LeafCount; j++)
                    {
                        // The lookup is by position j within the current twig, so leaf j gets the
                        // same verdict in every branch.
                        if (indexStatus[j])
                        {
                            pos_pears.Add(twig[j]);
                            if (insert_nulls)
                                neg_pears.Add(null);
                        }
                        else
                        {
                            neg_pears.Add(twig[j]);
                            if (insert_nulls)
                                pos_pears.Add(null);
                        }
                    }

                    // As in the mixed pass, branches with no entries are skipped, so empty input
                    // twigs are dropped.
                    if (pos_pears.Count > 0)
                    {
                        pos_paths.Add(path);
                        pos_twigs.Add(Garden.ITwigFromPears(pos_pears));
                    }
                    if (neg_pears.Count > 0)
                    {
                        neg_paths.Add(path);
                        neg_twigs.Add(Garden.ITwigFromPears(neg_pears));
                    }
                }
            }
            else
            {
                // This case covers no rule strings, only failed parses, or rules that test neither
                // paths nor indices. The input is passed to Positive unchanged, Negative is left
                // empty, and the output step is skipped.
                access.AddError("Blank Rules", "At least a single rule which differentiates between paths or items is required for splitting.");
                access.SetTree(0, inTree);
                access.SetTree(1, Garden.ITreeEmpty());
                return;
            }


            // Assign
            access.SetTree(0, Garden.ITreeFromITwigs(new(pos_paths), pos_twigs));
            access.SetTree(1, Garden.ITreeFromITwigs(new(neg_paths), neg_twigs));

            // Each of these helpers returns true at the first matching rule, which gives OR
            // semantics over the rule list. Every pass above that calls one of them needs at least
            // one kept rule, so the list is never empty when they are called.
            bool PathMatches(Path path)
            {
                foreach (var rule in rules)
                {
                    if (rule.IsMatch(path))
                        return true;
                }
                return false;
            }
            bool ItemMatches(int item)
            {
                foreach (var rule in rules)
                {
                    if (rule.IsMatch(item))
                        return true;
                }
                return false;
            }
            // This is the only helper that receives the path and the index together, and it is
            // used by the mixed pass alone.
            bool SiteMatches(Path path, int item)
            {
                foreach (var rule in rules)
                {
                    if (rule.IsMatch(path, item))
                        return true;
                }
                return false;
            }
        }
    }
}
