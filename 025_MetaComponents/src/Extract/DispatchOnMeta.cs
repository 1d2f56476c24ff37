/*
 * Splits each incoming list of items into a positive and a negative output, according to whether
 * each item's meta data satisfies at least one rule from the rule tree. Process reads the rule
 * texts and turns them into filters through DisplayRule parsing. The parsed result is cached
 * against the identity of the rule tree, so an unchanged tree is parsed only once across calls.
 * The RetainTopology flag is set from the input panel toggles and stored in CustomValues. It
 * decides whether the output an item was not sent to gets a null in its place, so that both
 * outputs keep the input's length.
 */
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;

namespace MetaComponents.Extract
{
    /// <summary>
    /// Dispatch based on meta data.
    /// </summary>
    [IoId("00000000-409b-4b90-a4c5-f6392416e4bb")]
    [Author("JDoe")]
    public sealed class DispatchOnMeta : Component
    {
        /// <summary>
        /// When true, every item produces one entry in each output, with a null standing in on the
        /// side it was not sent to.
        /// </summary>
        private bool _retainTopology;     // Keep nulls

        /// <summary>
        /// One tuple holds the rule tree, its parse errors and the filters; readers copy it under
        /// the lock so they always see a consistent triple.
        /// </summary>
        private (ITree tree, string[] errors, RuleFilter[] filter) _cache;
        /// <summary>
        /// A private lock object, so code outside the class cannot contend for the same lock; every
        /// access to _cache below goes through it.
        /// </summary>
        private readonly object _cacheLock = new();

        /// <summary>
        /// Deserializing constructor: restores the flag that the RetainTopology setter stores in
        /// CustomValues, falling back to false when nothing was stored.
        /// </summary>
        public DispatchOnMeta(IReader reader)
            : base(reader)
        {
            _retainTopology = CustomValues.Get("RetainTopology", false);
        }

        /// <summary>
        /// New-instance constructor: registers the component under Data/Meta and reads the stored
        /// flag the same way as the deserializing constructor.
        /// </summary>
        public DispatchOnMeta()
            : base(new Nomen("Dispatch Meta Data", "Dispatch items based on meta data compliance.", "Data", "Meta", 2, Rank.Normal))
        {
            _retainTopology = CustomValues.Get("RetainTopology", false);
        }

        protected override void AddInputs(InputAdder inputs)
        {
            // Twig access makes Process run once per list of items, so dispatching and topology
            // retention work within one list at a time.
            inputs.AddGeneric("Data", "Dt", "Data to dispatch.", Access.Twig);
            // Tree access hands the whole rule tree to every call, so every rule is applied to
            // every list; with nothing connected the rules default to the single text "*".
            inputs.AddText("Meta Rules", "Ru", "Meta data rules. All rules are applied to all items.", Access.Tree).Set("*");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            // Both outputs receive the lists built in Process; with RetainTopology on, each has
            // exactly as many entries as the input list.
            outputs.AddGeneric("Positive", "Ps", "Data with meta data matching at least one of the patterns.", Access.Twig);
            outputs.AddGeneric("Negative", "Ng", "Data without meta data, or whose meta data does not match any of the patterns.", Access.Twig);
        }

        public bool RetainTopology
        {
            get => _retainTopology;
            // Returns early when nothing changes, so assigning the current value neither writes
            // CustomValues nor expires the component; otherwise the new value is stored for the
            // deserializing constructor and the component is expired so its outputs are
            // recomputed.
            set
            {
                if (_retainTopology == value)
                {
                    return;
                }

                _retainTopology = value;
                CustomValues.Set("RetainTopology", value);
                Expire();
            }
        }

        /// <summary>
        /// Adds a Topology category with two mutually exclusive toggles bound to RetainTopology,
        /// then places that category below State.
        /// </summary>
        public override void AppendToInputPanel(InputPanel panel)
        {
            base.AppendToInputPanel(panel);

            using (panel.BeginCategory("Topology"))
            {
                var bar = new Bar { ElementHeight = 48 };
                bar.Style = bar.Style.WithoutCategories(); // flat toolbar

                var buttonBreakTopology = AbstractIcon.FromResource("BreakTopology", typeof(Arithmetic));
                var buttonRetainTopology = AbstractIcon.FromResource("RetainTopology", typeof(Arithmetic));

                // Each handler acts only when the state actually changes: it adds an undo record
                // for the property before assigning it, then restarts the document's solution if
                // the component sits in a document.
                bar.AddRadioToggle(buttonBreakTopology, "Topology.Topology.Break Topology//Items are only moved to the specified output, causing the topology of the output data to differ.", !RetainTopology, _ =>
                {
                    if (RetainTopology)
                    {
                        AddUndoRecord(new VerbNoun("Break", "Topology"), new PropertyAction(this, nameof(RetainTopology)));
                        RetainTopology = false;
                        Expire();
                        Document?.Solution.Start();
                    }
                }).OnColour = OpenColor.Yellow3;

                bar.AddRadioToggle(buttonRetainTopology, "Topology.Topology.Retain Topology//Nulls are inserted into the unspecified output to keep the data topology intact.", RetainTopology, _ =>
                {
                    if (!RetainTopology)
                    {
                        AddUndoRecord(new VerbNoun("Retain", "Topology"), new PropertyAction(this, nameof(RetainTopology)));
                        RetainTopology = true;
                        Expire();
                        Document?.Solution.Start();
                    }
                }).OnColour = OpenColor.Cyan3;

                panel.Add(new BarControl(bar));
            }

            panel.MoveCategoryBelow("Topology", "State");
        }
        
        protected override void Process(IDataAccess access)
        {
            // Input

            access.GetITwig(0, out var twig);

            // cache starts null
            // iff cache is now null, recreate filter from rule text
            // iff cache is valid, use it
            // otherwise fire error

            bool retain = RetainTopology;
            // Capacity is the input length, which is the exact final length of both lists in
            // retain mode.
            var pos = new List<IPear>(twig.LeafCount);
            var neg = new List<IPear>(twig.LeafCount);

            // Positive and Negative keep both lists in step: in retain mode every call adds one
            // entry to each. Example: items a, b, c where a and c match give Ps [a, null, c] and
            // Ng [null, b, null]; without retain they give Ps [a, c] and Ng [b].
            void Positive(IPear pear)
            {
                pos.Add(pear);
                if (retain)
                {
                    neg.Add(null);
                }
            }

            void Negative(IPear pear)
            {
                neg.Add(pear);
                if (retain)
                {
                    pos.Add(null);
                }
            }

            // Rule text

            access.GetTree(1, out Tree<string> tree);

            // Copy value onto stack under the lock, as a tuple copy is not atomic.
            (ITree, string[], RuleFilter[]) cache;
            // A fast first check: when the rule tree is the very object already cached, no parsing
            // and no second lock are needed.
            lock (_cacheLock)
            {
                cache = _cache;
            }
            var (refTree, errArr, filArr) = cache;

            // Is string dirty?
            if (!ReferenceEquals(refTree, tree))
            {
                // Parsing and storing happen inside a single lock, so two calls seeing the same
                // new tree parse it only once and the three cached parts are written together.
                lock (_cacheLock)
                {
                    // Reaquire value in case we had to wait for the lock.
                    cache = _cache;
                    (refTree, errArr, filArr) = cache;

                    // Is string still dirty after locking?
                    if (!ReferenceEquals(refTree, tree))
                    {
                        // Yes: create new filter from updated string.

                        var filter = new List<RuleFilter>(tree.LeafCount);
                        // A set, so an error message produced by several rules is reported only
                        // once.
                        var set = new HashSet<string>();
                        string error = null;
                        foreach (var text in tree.NonNullItems)
                        {
                            // Each rule text is prefixed with "Hide " to form a complete display
                            // rule, e.g. the default "*" is parsed as "Hide *"; only results whose
                            // command is Hide contribute a filter, while any message in error is
                            // kept regardless.
                            var rule = DisplayRule.Parse("Hide " + text, out error);
                            if (rule.Command == RuleCommand.Hide)
                            {
                                filter.Add(rule.Filter);
                            }
                            if (!string.IsNullOrEmpty(error))
                            {
                                set.Add(error);
                            }
                        }

                        // Recache.
                        filArr = filter.ToArray();
                        errArr = set.ToArray();
                        // The cache key is the tree object itself: a new tree instance triggers
                        // reparsing even if its texts are equal.
                        _cache = (tree, errArr, filArr);
                    }
                }
            }

            // Error?
            if (!errArr.IsNullOrEmpty())
            {
                // Errors come from the cache, so they are reported again on every call, not only
                // on the call that parsed them.
                foreach (var err in errArr)
                {
                    access.AddError("Invalid Rule Notation", err);
                }
            }

            // If filter could not resolve, return empty output.
            if (filArr.IsNullOrEmpty())
            {
                // Without filters nothing can match: the whole input goes to Negative unchanged,
                // while Positive gets either an empty list or, in retain mode, nulls matching the
                // input's length and constraint.
                if (retain)
                {
                    access.SetTwig(0, Garden.ITwigNulls(twig.Constraint, twig.LeafCount));
                }
                else
                {
                    access.SetTwig(0, Garden.ITwigEmpty());
                }
                access.SetTwig(1, twig);
                return;
            }

            // Dispatch items
            for (int q = 0; q < twig.LeafCount; q++)
            {
                // Null items and items without meta data go to Negative without testing any
                // filter.
                var pear = twig[q];
                var meta = pear?.Meta;
                if (meta.IsNullOrEmpty())
                {
                    Negative(pear);
                    continue;
                }

                bool applies = false;
                // Filters are OR-ed: the first one that applies sends the item to Positive and
                // ends the loop.
                foreach (var filter in filArr)
                {
                    if (filter.Applies(meta))
                    {
                        applies = true;
                        break;
                    }
                }

                if (applies)
                {
                    Positive(pear);
                }
                else
                {
                    Negative(pear);
                }
            }

            access.SetTwig(0, Garden.ITwigFromPears(pos));
            access.SetTwig(1, Garden.ITwigFromPears(neg));
        }
    }
}
