/*
 * Provides Grasshopper2 list and tree components that resize, shrink, equalise, snip or split
 * lists and re-path the branches of a tree. Each component declares its inputs and outputs, and
 * its Process method reads them by position from IDataAccess and writes the resulting twig or tree
 * back by position. Most of the list work is delegated to ITwig.Shrink and ITwig.Expand with a
 * chosen ShrinkMethod or ExpandMethod. ShortestList also keeps its ShrinkMethod in CustomValues
 * under the "ShrinkMethod" key and lets the user change it from a radio bar in the input panel,
 * with undo support.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using System.Reflection;
using Grasshopper2;
using GrasshopperIO;

namespace DataComponents.List
{
    /// <summary>
    /// Lengthens or shortens a list by repeating items, either the whole list in order or each item
    /// in place. The RepeatRule decides whether the result hits the target exactly, stops at the
    /// last full repetition below it, or goes over to the next full repetition.
    /// </summary>
    [AuthorAttribute("ObleDor")]
    [IoIdAttribute("00000000-0713-4f8c-ac75-04d7179ee324")]
    public sealed class ResizeList : Component
    {
        public ResizeList() : base(new Nomen("Resize List", "Resize a list by repeating its items until a given length is reached.", "Data", "List", 1, Rank.Obscure)) { }
        public ResizeList(IReader reader) : base(reader) { }
        /// <summary>
        /// Process reads these by position, so the order here (list, length, rule, repeat flag)
        /// must stay in step with the indices 0 to 3 used there.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("List", "Li", "List to resize.").Set("Lemon", "Orange", "Kumquat");
            inputs.AddInteger("Target Length", "Ln", "Target length of resized list.", new UiInteger(8, 1, 1000));
            inputs.AddEnum<RepeatRule>("Rule", "Ru", "Repeating rule.", RepeatRule.Exact);
            inputs.AddBoolean("Repeat List", "Rl", "If true, the list as a whole is repeated, keeping the ordering of items mostly intact.").Set(true);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Result", "Li", "Resized list.");
        }
        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out ITwig list);
            access.GetItem(1, out int targetLength);
            access.GetItem(2, out RepeatRule rule);
            access.GetItem(3, out bool repeatList);

            // The division, the modulo and the RemoveRange call below all assume a non-negative
            // target length.
            access.RectifyNonNegative(ref targetLength, "list size");

            // A zero target gives an empty twig whatever the input holds, and this happens before
            // the empty-list check.
            if (targetLength == 0)
            {
                access.SetTwig(0, Garden.ITwigEmpty());
                return;
            }

            // With nothing to repeat, the result is targetLength nulls. This also keeps
            // pears.Length above zero for the division and modulo below.
            if (list.LeafCount == 0)
            {
                access.SetTwig(0, Garden.ITwigNulls(typeof(object), targetLength));
                return;
            }

            // What's here now
            IPear[] pears = list.ToPearArray(ToArrayMethod.Always);

            // What we want to have when we're done
            List<IPear> resized = new List<IPear>();

            // Amount of repeats for each pear
            int y = targetLength / pears.Length;

            // y is the whole number of repeats that fit. For example, with three items and a
            // target of 8, y = 8 / 3 = 2.
            switch (rule)
            {
                // With list repetition and the 3-item default at length 8, whole copies are
                // appended until the count reaches 9. The cut below then leaves Lemon, Orange,
                // Kumquat, Lemon, Orange, Kumquat, Lemon, Orange.
                case RepeatRule.Exact:
                    if (repeatList)
                        // List repetition
                        while (resized.Count < targetLength)
                            resized.AddRange(pears);
                    else
                    {
                        // Element repetition
                        int y2 = targetLength % pears.Length;
                        // The remainder y2 (8 % 3 = 2) is spread over the first y2 items, so the
                        // counts are 3, 3, 2. That gives Lemon x3, Orange x3, Kumquat x2, which
                        // adds up to y * n + y2 = 8 exactly.
                        for (int j = 0; j < pears.Length; j++)
                        {
                            int num = y + ((j < y2) ? 1 : 0);
                            resized.AddRange(Enumerable.Repeat(pears[j], num));
                        }
                    }
                    // Trims the overshoot left by list repetition. Element repetition already
                    // gives exactly targetLength items, so the call removes zero items in that
                    // case.
                    resized.RemoveRange(targetLength, resized.Count - targetLength);
                    break;
                // Rounds the repeat count up when the target isn't an exact multiple: 8 over 3
                // items gives y = 3 and 9 items. It then falls into the StopShort code, which
                // builds y full repetitions.
                case RepeatRule.OverStep:
                    if (y * pears.Length < targetLength) y++;
                    goto case RepeatRule.StopShort;
                // Uses the rounded-down y, so 8 over 3 items gives 6 items. When the target is
                // shorter than the list, y is 0 and the result is empty; OverStep would give one
                // copy in that case.
                case RepeatRule.StopShort:
                    if (repeatList)
                        // List repetition
                        for (int j = 0; j < y; j++)
                            resized.AddRange(pears);
                    else
                    {
                        // Element repetition
                        for (int i = 0; i < pears.Length; i++)
                            for (int j = 0; j < y; j++)
                                resized.Add(pears[i]);
                    }
                    break;
                // Any other rule value leaves resized empty, so the output is an empty twig.
                default:
                    break;
            }

            access.SetTwig(0, Garden.ITwigFromPears(resized));
        }
    }

    /// <summary>
    /// Cuts a list down to a target count, with the ShrinkMethod deciding which items survive.
    /// </summary>
    [AuthorAttribute("ObleDor")]
    [IoIdAttribute("00000000-36a0-4a45-9106-5c7a93e346f5")]
    public sealed class ShrinkList : Component
    {
        public ShrinkList() : base(new Nomen("Shrink", "Shorten a list by removing items according to a specified culling method.", "Data", "List", 1)) { }
        public ShrinkList(IReader reader) : base(reader) { }
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("List", "Li", "List to shrink.").Set("Apricot", "Banana", "Cherry", "Lemon", "Lime");
            inputs.AddInteger("Target", "Tn", "Number of items after shrinking.", new UiInteger(3, 1, 1000));
            inputs.AddEnum<ShrinkMethod>("Method", "Me", "Item removal method.", ShrinkMethod.RetainLeading);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Result", "Li", "Shrunk list containing fewer items.");
        }
        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out ITwig list);
            access.GetItem(1, out int targetCount); // number of items in the exit list
            access.GetItem(2, out ShrinkMethod method); // how to shrink?

            // The target is kept within 0 to the list's leaf count, so Shrink is never asked for
            // more items than the list holds.
            access.RectifyDomain(ref targetCount, (0, list.LeafCount), "target count");

            access.SetTwig(0, list.Shrink(targetCount, method));
        }
    }

    /// <summary>
    /// Takes any number of lists and shrinks each one to the length of the shortest. Input i always
    /// pairs with output i, and one user-selected ShrinkMethod is applied to all of them.
    /// </summary>
    [AuthorAttribute("ObleDor")]
    [IoIdAttribute("00000000-aa25-4ca3-8c81-f0005fb79e77")]
    public sealed class ShortestList : Component
    {
        /// <summary>
        /// In-memory copy of the "ShrinkMethod" custom value. The Mechanism setter keeps the two in
        /// step.
        /// </summary>
        ShrinkMethod _mechanism;

        public ShortestList() : base(new Nomen("Shortest List", "Shrink lists in a collection until they are all equally short.", "Data", "List", 5)) {
            // RetainLeading is the fallback when no stored value exists under the key.
            _mechanism = (ShrinkMethod)CustomValues.Get("ShrinkMethod", (int)ShrinkMethod.RetainLeading);
        }
        /// <summary>
        /// Uses the same lookup as the default constructor, run after the base reader constructor.
        /// </summary>
        public ShortestList(IReader reader) : base(reader) {
            _mechanism = (ShrinkMethod)CustomValues.Get("ShrinkMethod", (int)ShrinkMethod.RetainLeading);
        }

        /// <summary>
        /// Both sides start with two unnamed parameters. VariableParameterMaintenance gives them
        /// their names, fallback letters and requirement.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric(string.Empty, string.Empty, string.Empty);
            inputs.AddGeneric(string.Empty, string.Empty, string.Empty);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric(string.Empty, string.Empty, string.Empty);
            outputs.AddGeneric(string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Side and index are ignored, because every creation adds a matched input and output,
        /// whichever side was clicked.
        /// </summary>
        public override bool CanCreateParameter(Side side, int index) => true;
        /// <summary>
        /// Removal is allowed on either side while any input exists, and it always removes the
        /// pair.
        /// </summary>
        public override bool CanRemoveParameter(Side side, int index) => Parameters.InputCount > 0;

        /// <summary>
        /// Inserts an input and an output at the same index, so Process can write twig i to output
        /// i.
        /// </summary>
        public override void DoCreateParameter(Side side, int index, ActionList undo)
        {
            Parameters.AddInput(new GenericParameter(string.Empty, string.Empty, string.Empty, Access.Twig), index, undo);
            Parameters.AddOutput(new GenericParameter(string.Empty, string.Empty, string.Empty, Access.Twig), index, undo);
        }
        /// <summary>
        /// Removes both parameters at the index to keep the one-to-one pairing that Process depends
        /// on.
        /// </summary>
        public override void DoRemoveParameter(Side side, int index, ActionList undo)
        {
            Parameters.RemoveInput(index, undo);
            Parameters.RemoveOutput(index, undo);
        }

        /// <summary>
        /// Renames every pair after a change. For example, index 0 becomes "First List" with
        /// fallback name "A" on both sides.
        /// </summary>
        public override void VariableParameterMaintenance()
        {
            int count = Parameters.InputCount;
            string[] taglist = Prose.LabelSequence("{0}", "ABCDEFGHIJKLMNOPQRSTUVWXYZ").Take(count).ToArray();
            for (int i = 0; i < count; i++)
            {
                string oName = (i + 1).ToEnglishOrdinal();
                Parameters.Input(i).ModifyNameAndInfo(oName + " List", oName + " list to shrink.");
                Parameters.Output(i).ModifyNameAndInfo(oName + " List", oName + " shrunk list.");

                Parameters.Input(i).FallbackName = taglist[i];
                Parameters.Output(i).FallbackName = taglist[i];
                // Inputs may be left unconnected, and Process treats a missing list as empty.
                Parameters.Input(i).Requirement = Requirement.MayBeMissing;
            }
        }

        public override void AppendToInputPanel(InputPanel panel)
        {
            base.AppendToInputPanel(panel);
            AppendShrinkageToPanel(panel);
        }
        /// <summary>
        /// Builds a bar of five mutually exclusive toggles, one per ShrinkMethod, under a
        /// "Mechanism" category in the input panel.
        /// </summary>
        void AppendShrinkageToPanel(InputPanel panel)
        {
            // 'Mechanism' group with 5 options as a bar.
            RadioToggle optRepeat1 = null;
            // All five toggles are declared before any is built, so each callback and
            // DeselectOthers can refer to every one of them.
            RadioToggle optRepeat2 = null;
            RadioToggle optRepeat3 = null;
            RadioToggle optRepeat4 = null;
            RadioToggle optInterpolate = null;
            // Icons are looked up as resources in the assembly that contains the Arithmetic type.
            IIcon iRepeat1 = AbstractIcon.FromResource("RepeatLeading", Assembly.GetAssembly(typeof(Arithmetic)));
            IIcon iRepeat2 = AbstractIcon.FromResource("RepeatInner", Assembly.GetAssembly(typeof(Arithmetic)));
            IIcon iRepeat3 = AbstractIcon.FromResource("RepeatTrailing", Assembly.GetAssembly(typeof(Arithmetic)));
            IIcon iRepeat4 = AbstractIcon.FromResource("RepeatExtremes", Assembly.GetAssembly(typeof(Arithmetic)));
            IIcon iInterpolate = AbstractIcon.FromResource("RepeatInterpolate", Assembly.GetAssembly(typeof(Arithmetic)));
            Nomen nRepeat1 = new Nomen("Retain Leading", "Retain values at the start of the list.");
            Nomen nRepeat2 = new Nomen("Retain Inner", "Retain values in the middle of the list.");
            Nomen nRepeat3 = new Nomen("Retain Trailing", "Retain values at the end of the list.");
            Nomen nRepeat4 = new Nomen("Retain Extemes", "Retain values at both ends of the list.");
            Nomen nInterpolate = new Nomen("Interpolate", "Interpolate the list.");
            // Each callback acts only when its toggle is switched on and the mechanism actually
            // changes. It adds the undo record first, then sets Mechanism, then turns the other
            // toggles off.
            optRepeat1 = new RadioToggle(iRepeat1, nRepeat1, Mechanism == ShrinkMethod.RetainLeading, (state) =>
            {
                if (state && Mechanism != ShrinkMethod.RetainLeading)
                {
                    AddUndoRecordFor("Retain", "Leading");
                    Mechanism = ShrinkMethod.RetainLeading;
                    DeselectOthers(optRepeat1);
                }
            });
            optRepeat2 = new RadioToggle(iRepeat2, nRepeat2, Mechanism == ShrinkMethod.RetainInner, (state) =>
            {
                if (state && Mechanism != ShrinkMethod.RetainInner)
                {
                    AddUndoRecordFor("Retain", "Inner");
                    Mechanism = ShrinkMethod.RetainInner;
                    DeselectOthers(optRepeat2);
                }
            });
            optRepeat3 = new RadioToggle(iRepeat3, nRepeat3, Mechanism == ShrinkMethod.RetainTrailing, (state) =>
            {
                if (state && Mechanism != ShrinkMethod.RetainTrailing)
                {
                    AddUndoRecordFor("Retain", "Trailing");
                    Mechanism = ShrinkMethod.RetainTrailing;
                    DeselectOthers(optRepeat3);
                }
            });
            optRepeat4 = new RadioToggle(iRepeat4, nRepeat4, Mechanism == ShrinkMethod.RetainExtreme, (state) =>
            {
                if (state && Mechanism != ShrinkMethod.RetainExtreme)
                {
                    AddUndoRecordFor("Retain", "Extremes");
                    Mechanism = ShrinkMethod.RetainExtreme;
                    DeselectOthers(optRepeat4);
                }
            });
            optInterpolate = new RadioToggle(iInterpolate, nInterpolate, Mechanism == ShrinkMethod.Interpolate, (state) =>
            {
                if (state && Mechanism != ShrinkMethod.Interpolate)
                {
                    AddUndoRecordFor("Interpolate", "List");
                    Mechanism = ShrinkMethod.Interpolate;
                    DeselectOthers(optInterpolate);
                }
            });

            // Each toggle has its own "on" colour, which tells the options apart in the bar.
            optRepeat1.OnColour = Grasshopper2.Eto.Drawing.OpenColor.Teal2;
            optRepeat2.OnColour = Grasshopper2.Eto.Drawing.OpenColor.Teal3;
            optRepeat3.OnColour = Grasshopper2.Eto.Drawing.OpenColor.Teal4;
            optRepeat4.OnColour = Grasshopper2.Eto.Drawing.OpenColor.Teal5;
            optInterpolate.OnColour = Grasshopper2.Eto.Drawing.OpenColor.Yellow2;

            // The category is open only inside this using block, so the bar is the only element
            // placed in it.
            using (panel.BeginCategory("Mechanism"))
            {
                var elmnt = panel.AddBar(false, optRepeat1, optRepeat2, optRepeat3, optRepeat4, optInterpolate);
                elmnt.ElementHeight = 24;
            }
            // Places the new category after the panel's "State" category.
            panel.MoveCategoryBelow("Mechanism", "State");

            // Forces the other four toggles off. The callbacks respond only to a true state, so
            // switching these off doesn't change Mechanism again.
            void DeselectOthers(RadioToggle ignore)
            {
                if (optRepeat1 != ignore) optRepeat1.SetState(false);
                if (optRepeat2 != ignore) optRepeat2.SetState(false);
                if (optRepeat3 != ignore) optRepeat3.SetState(false);
                if (optRepeat4 != ignore) optRepeat4.SetState(false);
                if (optInterpolate != ignore) optInterpolate.SetState(false);
            }

            void AddUndoRecordFor(string verb, string noun)
            {
                // The property is restored by name, so renaming Mechanism has to update this call
                // as well. With ExpireSolution as the response, an undo also re-solves the component.
                AddUndoRecord(new VerbNoun(verb, noun), new PropertyAction(this, nameof(Mechanism), Effects.ExpireSolution));
            }
        }
        /// <summary>
        /// Setting a new value updates the field, persists it to CustomValues and schedules a
        /// delayed re-solve. Setting the same value does nothing.
        /// </summary>
        public ShrinkMethod Mechanism
        {
            get => _mechanism;
            set
            {
                if (_mechanism != value)
                {
                    _mechanism = value;
                    CustomValues.Set("ShrinkMethod", (int)value);
                    // The null-conditional means a component outside a document only stores the
                    // value.
                    Document?.Solution.DelayedExpire(this);
                }
            }
        }

        /// <summary>
        /// With lists of 5 and 3 items, shortest is 3 and both outputs get 3 items. If one input is
        /// missing, shortest becomes 0 and every output is empty.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            // Collect the lists. Null lists are converted to empty lists.
            ITwig[] twigs = new ITwig[Parameters.InputCount];
            // Starts at int.MaxValue so the first list's count always replaces it.
            int shortest = int.MaxValue;
            for (int i = 0; i < twigs.Length; i++)
            {
                access.GetITwig(i, out ITwig twig);
                twig ??= Garden.ITwigEmpty();
                twigs[i] = twig;
                shortest = Math.Min(shortest, twig.LeafCount);
            }

            // Shrink to the cut-off length.
            for (int i = 0; i < twigs.Length; i++)
                access.SetTwig(i, twigs[i].Shrink(shortest, Mechanism));
        }
    }

    /// <summary>
    /// Moves the twigs of a tree onto new paths, either position by position or by matching search
    /// paths to replacement paths. Twigs that end up on the same path are merged.
    /// </summary>
    [AuthorAttribute("ObleDor")]
    [IoIdAttribute("00000000-3d30-4e33-a3c2-e662445f94cc")]
    public sealed class ReplacePaths : Component
    {
        public ReplacePaths() : base(new Nomen("Replace Paths", "Replace some or all paths in a tree.", "Data", "Tree", 40, Rank.Obscure))
        {
        }
        public ReplacePaths(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Tree", "Tr", "Tree whose paths to replace.", Access.Tree);
            inputs.AddPath("Search", "Pa", "Paths to replace. If omitted, all paths in the tree are replaced one by one.", Access.Twig, Requirement.MayBeMissing);
            inputs.AddPath("Replace", "Pb", "Replacement paths.");
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Modified Tree", "Tr", "Tree with replaced paths.", Access.Tree);
        }

        /// <summary>
        /// Both branches fill a SortedList keyed by path, so the output tree comes out in path
        /// order whatever order the replacements produce.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            access.GetITree(0, out ITree sourceTree);
            access.GetTwig(1, out Twig<Path> pathsSearch);
            access.GetTwig(2, out Twig<Path> pathsReplace);

            var destination = new SortedList<Path, ITwig>(sourceTree.PathCount);
            // Without search paths, twig i takes replacement path i. With 4 twigs and 2
            // replacement paths, twigs 2 and 3 get the last path incremented by 1 and by 2, and a
            // warning is raised.
            if (pathsSearch is null || pathsSearch.LeafCount == 0)
            {
                for (int i = 0; i < sourceTree.PathCount; i++)
                {
                    int ir = Math.Min(i, pathsReplace.LeafCount - 1);
                    var pr = pathsReplace.ItemAt(ir);
                    var twig = sourceTree.Twigs[i];
                    // A null replacement path drops that twig from the result.
                    if (pr is null) continue;
                    if (ir < i)
                    {
                        pr = pr.Increment(i - ir);
                        access.AddWarning("Insufficient Paths", "There are fewer replacement paths than twigs. The last available path had to be incremented.");
                    }
                    // SortedList.Add throws on a duplicate key, so an existing entry is merged,
                    // removed and then re-added with the merged twig.
                    if (destination.TryGetValue(pr, out ITwig existing))
                    {
                        twig = Garden.MergeTwigs(existing, twig);
                        destination.Remove(pr);
                    }
                    destination.Add(pr, twig);
                }
            }
            else
            {
                // Search and replace paths are paired by index, so unequal counts end processing
                // with an error and no output.
                if (pathsSearch.LeafCount != pathsReplace.LeafCount)
                {
                    access.AddError("Unmatched Paths", "When performing a path search-replace operation, an equal number of search and replace paths must be specified.");
                    return;
                }
                for (int i = 0; i < sourceTree.PathCount; i++)
                {
                    Path pS = sourceTree.Paths[i];
                    ITwig twig = sourceTree.Twigs[i];

                    // The first matching pair wins, and pairs with a null on either side are
                    // skipped. A path with no match keeps its original path.
                    for (int j = 0; j < pathsSearch.LeafCount; j++)
                    {
                        if (pathsSearch.NullAt(j)) continue;
                        if (pathsReplace.NullAt(j)) continue;
                        if (pS == pathsSearch.ItemAt(j))
                        {
                            pS = pathsReplace.ItemAt(j);
                            break;
                        }
                    }

                    if (destination.TryGetValue(pS, out ITwig existing))
                    {
                        twig = Garden.MergeTwigs(existing, twig);
                        destination.Remove(pS);
                    }
                    destination.Add(pS, twig);
                }
            }

            // Keys and values of the SortedList are listed in the same sorted order, so each path
            // stays paired with its twig.
            access.SetTree(0, Garden.ITreeFromITwigs(new Paths(destination.Keys), destination.Values));
        }
    }

    /// <summary>
    /// Removes a count of items from the start and from the end of a list. A negative count grows
    /// that end instead, by repeating its items.
    /// </summary>
    [AuthorAttribute("ObleDor")]
    [IoIdAttribute("00000000-9aae-4390-8d33-530efd4b9e10")]
    public sealed class SnipList : Component
    {
        public SnipList() : base(new Nomen("Snip List", "Shorten a list by removing leading and/or trailing items.", "Data", "List", 2)) { }
        public SnipList(IReader reader) : base(reader) { }
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("List", "Li", "List to snip.").Set("Apricot", "Banana", "Cherry", "Dewberry", "Lemon");
            inputs.AddInteger("Start", "Bg", "Number of items to remove from the beginning of the list.", new UiInteger(1, 0, 100));
            inputs.AddInteger("End", "En", "Number of items to remove from the end of the list.", new UiInteger(1, 0, 100));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Result", "Li", "Snipped list.");
        }
        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out ITwig list);
            access.GetItem(1, out int snipBeg);
            access.GetItem(2, out int snipEnd);

            // With nothing to remove, the input is passed through unchanged.
            if (snipBeg == 0 && snipEnd == 0)
            {
                access.SetTwig(0, list);
                return;
            }

            // Removing exactly every item gives an empty twig. Zero-length input with zero counts
            // was already caught above.
            if (snipBeg + snipEnd == list.LeafCount)
            {
                access.SetTwig(0, Garden.ITwigEmpty());
                return;
            }

            // Asking for more removals than items is reported as an error, and the output is an
            // empty twig.
            if (snipBeg + snipEnd > list.LeafCount)
            {
                access.AddError($"The '{access.NameIn(1)}' and '{access.NameIn(2)}' inputs are invalid.", $"List is not long enough to remove a total of {snipBeg + snipEnd} items from it.");
                access.SetTwig(0, Garden.ITwigEmpty());
                return;
            }

            // Only a negative total gets here for an empty list, because the two checks above
            // catch a total of zero or more. Expand can't grow an empty list, so this is an error.
            if (list.LeafCount == 0)
            {
                access.AddError($"The '{access.NameIn(0)}' input contains no items.", $"Empty lists cannot be shrunk or extended.");
                access.SetTwig(0, list);
                return;
            }

            // Beginning snip
            if (snipBeg < 0) list = list.Expand(list.LeafCount - snipBeg, ExpandMethod.RepeatLeading);
            // Negative counts grow the list instead. For example, Start = -2 on 5 items expands it
            // to 7 by repeating the leading items. LeafCount is re-read at each step, so every
            // step works on the current length.
            if (snipEnd < 0) list = list.Expand(list.LeafCount - snipEnd, ExpandMethod.RepeatTrailing);
            // Keeping the trailing LeafCount - snipBeg items drops the first snipBeg. The
            // following step keeps the leading items to drop the last snipEnd. With the defaults
            // of 1 and 1, Apricot and Lemon go, leaving Banana, Cherry, Dewberry.
            if (snipBeg > 0) list = list.Shrink(list.LeafCount - snipBeg, ShrinkMethod.RetainTrailing);

            // End snip
            if (snipEnd > 0) list = list.Shrink(list.LeafCount - snipEnd, ShrinkMethod.RetainLeading);

            access.SetTwig(0, list);
        }
    }

    /// <summary>
    /// Splits a list at an index into the items before it and the items from it onwards.
    /// </summary>
    [AuthorAttribute("ObleDor")]
    [IoIdAttribute("00000000-b269-440e-acfc-2c342f145153")]
    public sealed class SplitList : Component
    {
        public SplitList() : base(new Nomen("Split List", "Split a list of items into two parts at a specified index.", "Data", "List", 2)) { }
        public SplitList(IReader reader) : base(reader) { }
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("List", "Li", "List to split.").Set("Apricot", "Banana", "Cherry");
            inputs.AddIndex("Index", "Ix", "Index of first item in the second output list.").Set(1);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("First List", "A", "The portion of the original list that comes before the splitting index.");
            outputs.AddGeneric("Second List", "B", "The portion of the original list starting at the splitting index.");
        }
        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out ITwig list);
            // LeafCount + 1 is passed as the range, so that an index one past the last item, which
            // gives an empty second list, is a valid position.
            access.GetIndex(1, list.LeafCount + 1, out int index);

            // Out-of-range indices raise an error and return before any output is set.
            if (index < 0)
            {
                IParameter ip = Parameters.Input(1);
                access.AddError(CommonMessages.IndexTooLowText(ip), CommonMessages.IndexTooLowInfo(ip), CommonMessages.IndexingActions(ip));
                return;
            }

            if (index > list.LeafCount)
            {
                IParameter ip = Parameters.Input(1);
                access.AddError(CommonMessages.IndexTooHighText(ip), CommonMessages.IndexTooHighInfo(ip), CommonMessages.IndexingActions(ip));
                return;
            }

            // Index 0 puts the whole list in the second output, and the first output is empty.
            if (index == 0)
            {
                access.SetTwig(0, Garden.ITwigEmpty());
                access.SetTwig(1, list);
                return;
            }

            // An index equal to the count puts everything in the first output, and the second is
            // empty.
            if (index == list.LeafCount)
            {
                access.SetTwig(0, list);
                access.SetTwig(1, Garden.ITwigEmpty());
                return;
            }

            // With Apricot, Banana, Cherry and index 1, the first list is Apricot and the second
            // is Banana, Cherry. The two Shrink calls keep complementary counts, so every item
            // appears exactly once.
            access.SetTwig(0, list.Shrink(index, ShrinkMethod.RetainLeading));
            access.SetTwig(1, list.Shrink(list.LeafCount - index, ShrinkMethod.RetainTrailing));
        }
    }
}
