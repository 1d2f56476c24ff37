/*
 * Builds a scrollable, collapsible documentation index and tracks what the user has selected in
 * it. The index is one flat array made of spec chapters, sections and specs, then topic categories
 * and topics, then glossary letter groups and terms, all in display order. Nesting comes only from
 * each element's Depth: Organise works out visibility from the expanded state of ancestors, and
 * Layout stacks the visible rows downward from the scroll offset. Every selection change runs
 * inside a Record block, which takes a State snapshot so it can fill the undo stack and raise
 * SelectionChanged. Draw lays out the rows and paints only those inside Bounds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DocumentationPlatform;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Icon;
using Rhino.PlugIns;

namespace Grasshopper.Documentation
{
    [SuppressMessage("Globalization", "CA1311:Specify a culture or use an invariant version", Justification = "Consumed by string resources")]
    internal sealed class ContentList
    {
        public const int Width = 250;
        /// <summary>
        /// Width of the expand column. DrawElementEdge trims this much off each row's highlight and
        /// shadow lines.
        /// </summary>
        public const int ExpandColumn = 10;
        public const int SelectColumn = 20;

        /// <summary>
        /// Flat array in display order, fixed after construction. A child follows its parent and
        /// has a larger Depth.
        /// </summary>
        private readonly ListElement[] _list;
        /// <summary>
        /// Starts dirty so the first Draw performs a layout.
        /// </summary>
        private bool _layoutDirty = true;
        private Eto.Drawing.RectangleF _bounds;
        /// <summary>
        /// Each stack holds the State snapshot taken before a recorded change. Undo and Redo move
        /// snapshots between the two stacks.
        /// </summary>
        private readonly Stack<State> _undo = new Stack<State>();
        private readonly Stack<State> _redo = new Stack<State>();
        private IIcon _important = AbstractIcon.FromName("Important");
        private IIcon _interesting = AbstractIcon.FromName("Interesting");

        /// <summary>
        /// Elements are appended in a fixed order (specs, topics, glossary), and that order is the
        /// top-to-bottom display order.
        /// </summary>
        public ContentList()
        {
            var list = new List<ListElement>();
            AppendSpecs(list);
            AppendTopics(list);
            AppendGlossary(list);
            SelectedCustom = null;
            _list = list.ToArray();

            // TotalHeight counts every element, visible or not. CurrentHeight counts only the
            // visible ones.
            int height = 0;
            foreach (var element in list)
            {
                height += element.Height;
            }
            this.TotalHeight = height;

            // Starts at offset zero with a finished animation. Organise then sets the initial
            // visibility from each element's expanded state.
            SetOffsetDirect(0.0f);
            Organise();
        }

        /// <summary>
        /// Adds one chapter element and one section element per chapter and section, followed by a
        /// SpecElement for each proxy that has a spec in the database.
        /// </summary>
        private static void AppendSpecs(List<ListElement> list)
        {
            list.Add(new SpecTopElement());
            foreach (var chapter in ObjectProxies.Chapters)
            {
                ListElement chapterElement = null;
                foreach (var section in chapter.Sections)
                {
                    ListElement sectionElement = null;
                    foreach (var proxy in section.Proxies)
                    {
                        var spec = Docs.Database.FindSpec(proxy.Id);
                        // Proxies without a spec add nothing, so a chapter or section with no
                        // documented proxy gets no header at all.
                        if (spec is null)
                            continue;
                        // Headers are created lazily on the first documented proxy. Both header
                        // elements are built from that proxy's Nomen.
                        if (chapterElement is null)
                        {
                            chapterElement = new SpecChapterElement(proxy.Nomen);
                            list.Add(chapterElement);
                        }
                        if (sectionElement is null)
                        {
                            sectionElement = new SpecSectionElement(proxy.Nomen);
                            list.Add(sectionElement);
                        }
                        list.Add(new SpecElement(proxy, spec));
                    }
                }
            }
        }

        /// <summary>
        /// Groups topics by category, then emits the categories and the topics within each one in
        /// sorted order.
        /// </summary>
        private static void AppendTopics(List<ListElement> list)
        {
            list.Add(new TopicTopElement());

            // Parallel arrays: grouped[i] holds the topics of categories[i].
            var categories = Array.Empty<string>();
            var grouped = Array.Empty<List<Topic>>();
            foreach (var topic in Docs.Database.Topics)
            {
                var category = topic.Category;
                // Null or blank categories are collected under one "Uncategorised" group.
                if (string.IsNullOrWhiteSpace(category))
                    category = "Uncategorised";
                var index = Array.IndexOf(categories, category);
                if (index < 0)
                {
                    // The results are assigned back, so a new category grows both arrays by one in
                    // step and their indices stay aligned.
                    categories = categories.Append(category);
                    grouped = grouped.Append(new List<Topic>(new[] { topic }));
                }
                else
                {
                    grouped[index].Add(topic);
                }
            }

            // Sorts the keys and reorders the topic lists with them, so the pairing survives. For
            // example, ["Views","Data"] becomes ["Data","Views"] and the lists swap too.
            System.Array.Sort(categories, grouped);
            for (int i = 0; i < categories.Length; i++)
            {
                list.Add(new TopicGroupElement(categories[i]));
                // Within a category, topics are ordered by Title using string.CompareTo.
                grouped[i].Sort((a, b) => a.Title.CompareTo(b.Title));
                foreach (var topic in grouped[i])
                    list.Add(new TopicElement(topic));
            }
        }

        /// <summary>
        /// Adds the glossary header, then terms sorted case-insensitively, with a new letter group
        /// element each time the first-letter code changes.
        /// </summary>
        private static void AppendGlossary(List<ListElement> list)
        {
            list.Add(new GlossaryTopElement());

            var terms = Docs.Database.Terms.ToArray();
            // With no terms, only the glossary header is added.
            if (terms.Length == 0)
                return;

            // Upper-casing both words before the ordinal compare makes "apple" and "Apple" sort
            // together.
            System.Array.Sort(terms, (a, b) => string.CompareOrdinal(a.Word.ToUpperInvariant(), b.Word.ToUpperInvariant()));
            // Group code of a term: a word starting with 'a' gives "Aa", and one starting with '3'
            // gives "#?". The word must be non-empty.
            string Code(Term term)
            {
                var c = term.Word[0];
                if (!char.IsLetter(c))
                    return "#?";
                return string.Format("{0}{1}", char.ToUpperInvariant(c), char.ToLowerInvariant(c));
            }

            // The first term always opens a group, which is why the loop below starts at index
            // one.
            var group = new GlossaryGroupElement(Code(terms[0]));
            list.Add(group);
            list.Add(new TermElement(terms[0]));
            for (int i = 1; i < terms.Length; i++)
            {
                var text = Code(terms[i]);
                // Because of the sort, terms with the same code sit next to each other. A group
                // element is added only when the code differs from the current group's text.
                if (!string.Equals(group.Text, text, StringComparison.Ordinal))
                {
                    group = new GlossaryGroupElement(text);
                    list.Add(group);
                }
                list.Add(new TermElement(terms[i]));
            }
        }

        public int TotalHeight { get; }
        /// <summary>
        /// Height of the visible rows. It is recomputed on every read and feeds the scroll clamp.
        /// </summary>
        public int CurrentHeight
        {
            get
            {
                int height = 0;
                for (int i = 0; i < _list.Length; i++)
                {
                    if (_list[i].Visible)
                        height += _list[i].Height;
                }
                return height;
            }
        }

        public IEnumerable<ListElement> Elements => _list;
        /// <summary>
        /// Yielded lazily in display order, so callers see the current Visible flags.
        /// </summary>
        public IEnumerable<ListElement> VisibleElements
        {
            get
            {
                for (int i = 0; i < _list.Length; i++)
                {
                    if (_list[i].Visible)
                        yield return _list[i];
                }
            }
        }

        public Eto.Drawing.RectangleF Bounds
        {
            get => _bounds;
            // Assigning an equal rectangle does nothing. Any real change marks the layout for
            // recomputation.
            set
            {
                if (_bounds == value)
                    return;
                _bounds = value;
                ExpireLayout();
            }
        }

        /// <summary>
        /// Scroll offset. Zero shows the first row at the top, and negative values scroll the
        /// content upward.
        /// </summary>
        public Animated<float> Offset { get; set; }
        /// <summary>
        /// Returns the offset actually used for layout, clamped to the range [view height − content
        /// height, 0]. With a context the animation is sampled through the context, otherwise at
        /// the current UTC time.
        /// </summary>
        public float OffsetWithinContext(Eto.Drawing.Context context)
        {
            float offset;
            if (context != null)
                offset = context.Animate(Offset);
            else
                offset = Offset.Evaluate(DateTime.UtcNow);
            // While the animation is running the layout is marked dirty again, so each Draw keeps
            // re-laying out until it settles.
            if (Offset.State == Grasshopper.UI.Animation.State.Busy)
                ExpireLayout();
            // A positive offset would leave a gap above the first row, so it is pinned to zero.
            if (offset >= 0.0f)
                return 0.0f;
            var height = CurrentHeight;
            // Holds the view height (Bounds.Height). An empty view yields zero.
            var width = Bounds.Height;
            if (width <= 0.0f)
                return 0.0f;
            // When the content fits in the view, the offset is clamped to zero.
            if (width >= height)
                return 0.0f;
            // Example: content 1000 tall in a 400 view allows offsets down to -600, so a request
            // for -700 returns -600.
            offset = Math.Max(offset, width - height);
            return offset;
        }

        /// <summary>
        /// Replaces the offset with an animation that is already finished at newValue, so the jump
        /// takes effect immediately.
        /// </summary>
        public void SetOffsetDirect(float newValue)
        {
            Offset = Animators.Finished(newValue, Duration.Slow, Motion.EaseInOut);
            ExpireLayout();
        }

        /// <summary>
        /// Returns the first visible row whose Bounds contain the point, or null. It relies on
        /// Bounds from the most recent Layout.
        /// </summary>
        public ListElement ElementAt(Eto.Drawing.PointF point)
        {
            foreach (var element in VisibleElements)
            {
                if (element.Bounds.Contains(point, 0f))
                    return element;
            }
            return null;
        }

        private void ExpireLayout()
        {
            _layoutDirty = true;
        }

        /// <summary>
        /// Gives each element its Bounds. It runs only when the layout is dirty.
        /// </summary>
        private void Layout(Eto.Drawing.Context context)
        {
            if (!_layoutDirty)
                return;
            // The flag is cleared before the offset is read, so OffsetWithinContext can set it
            // again during an animation and force another pass on the next Draw.
            _layoutDirty = false;

            var width = Bounds.Height;
            // With zero or negative view height, the element bounds keep their previous values.
            if (width <= 0.0f)
                return;

            float totalY = OffsetWithinContext(context);
            var left = Bounds.Left;
            var wide = Bounds.Width;

            //lay out elements
            for (int i = 0; i < _list.Length; i++)
            {
                var element = _list[i];
                if (element.Visible)
                {
                    // Rows are stacked top-down from the clamped offset, each spanning the full
                    // Bounds width.
                    element.Bounds = new Eto.Drawing.RectangleF(left, totalY, wide, element.Height);
                    totalY += element.Height;
                }
                else
                {
                    // Hidden elements get a zero-height rectangle at the current y, so they take
                    // no space.
                    element.Bounds = new Eto.Drawing.RectangleF(left, totalY, wide, 0.0f);
                }
            }
        }

        /// <summary>
        /// Recomputes Visible for every element below a root (Depth 0). The roots' own Visible
        /// values are not changed here.
        /// </summary>
        private void Organise()
        {
            for (int i = 0; i < _list.Length; i++)
            {
                if (_list[i].Depth == 0)
                    Organise(i);
            }
        }

        /// <summary>
        /// Sets each descendant of element i visible only if i is visible and expanded, recursing
        /// so deeper levels inherit the result. Then it skips ahead to the next sibling.
        /// </summary>
        private void Organise(int i)
        {
            var parent = _list[i];
            for (int j = i + 1; j < _list.Length; j++)
            {
                var child = _list[j];

                //early exit if next same level
                if (child.Depth <= parent.Depth)
                    break;

                //determine visible state
                if (child.Depth > parent.Depth)
                {
                    if (parent.Visible && parent.Expanded)
                        child.Visible = true;
                    else
                        child.Visible = false;
                    // Example: depths [0,1,2,2,1]. Organise(0) handles index 1, Organise(1)
                    // handles indices 2 and 3, and the scan below then jumps to index 4.
                    Organise(j);
                }

                //find next at this level
                bool found = false;
                // Looks for the next element at the child's level or shallower, skipping the
                // child's own subtree, which the recursion has already handled.
                for (int k = j + 1; k < _list.Length; k++)
                {
                    var kink = _list[k];

                    //early exit if next same level
                    if (kink.Depth <= parent.Depth)
                        return;

                    if (kink.Depth <= child.Depth)
                    {
                        found = true;
                        // Set to k−1 because the outer loop's increment then lands j on k.
                        j = k - 1;
                        break;
                    }
                }
                if (!found)
                    break;
            }
        }

        #region Selecting / Targetting

        /// <summary>
        /// Raised by Record.Dispose when a recorded block ends with a different selection state.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// When non-null, the custom content is the selection and takes precedence over the element
        /// flags in CurrentState.
        /// </summary>
        public Content SelectedCustom { get; private set; }
        public IEnumerable<Topic> SelectedTopics
        {
            get
            {
                foreach (var item in _list)
                {
                    if (item.Selected && item is TopicElement topicElement)
                        yield return topicElement.Topic;
                }
            }
        }
        public IEnumerable<Spec> SelectedSpecs
        {
            get
            {
                foreach (var item in _list)
                {
                    if (item.Selected && item is SpecElement specElement)
                        yield return specElement.Spec;
                }
            }
        }
        public IEnumerable<Term> SelectedTerms
        {
            get
            {
                foreach (var item in _list)
                {
                    if (item.Selected && item is TermElement termElement)
                        yield return termElement.Term;
                }
            }
        }

        /// <summary>
        /// Returns 0 while custom content is selected, otherwise the number of selected elements of
        /// any kind.
        /// </summary>
        public int SelectedCount
        {
            get
            {
                var count = 0;
                if (SelectedCustom is null)
                {
                    foreach (var item in _list)
                    {
                        if (item.Selected)
                            count++;
                    }
                }
                return count;
            }
        }

        internal int InterestingSelectedCount
        {
            get
            {
                var count = 0;
                foreach (var item in _list)
                {
                    if (item.Selected && ListElement.IsInteresting(item))
                        count++;
                }
                return count;
            }
        }
        internal int ImportantSelectedCount
        {
            get
            {
                var count = 0;
                foreach (var item in _list)
                {
                    if (item.Selected && ListElement.IsImportant(item))
                        count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Snapshot used for undo and change detection. It holds either the custom content or the
        /// set of selected element ids, never both.
        /// </summary>
        private State CurrentState
        {
            get
            {
                if (SelectedCustom is not null)
                    return new State(SelectedCustom);
                return new State(Ids());
            }
        }

        /// <summary>
        /// Linear search by element type and == on the term. It returns null when the term has no
        /// row, and the public Select and Show overloads then do nothing.
        /// </summary>
        private TermElement Find(Term term)
        {
            foreach (var element in Elements)
            {
                if (element is TermElement te && te.Term == term)
                    return te;
            }
            return null;
        }

        private SpecElement Find(Spec spec)
        {
            foreach (var element in Elements)
            {
                if (element is SpecElement spe && spe.Spec == spec)
                    return spe;
            }
            return null;
        }

        private TopicElement Find(Topic topic)
        {
            foreach (var element in Elements)
            {
                if (element is TopicElement te && te.Topic == topic)
                    return te;
            }
            return null;
        }

        /// <summary>
        /// Handles a click. On an expandable row it toggles expansion, which is not recorded for
        /// undo. On a selectable row it applies the selection mode inside a recorded block. Returns
        /// false on a miss or when the mode changes nothing.
        /// </summary>
        public bool Pick(Eto.Drawing.PointF point, SelectionMode mode)
        {
            var element = ElementAt(point);
            if (element == null)
                return false;

            if (element.Expandable)
            {
                element.Expanded = !element.Expanded;
                ExpireLayout();
                // Expansion changes visibility, so visibility must be recomputed and the layout
                // redone.
                Organise();
            }
            else if (element.Selectable)
            {
                using (BeginRecord())
                {
                    switch (mode)
                    {
                        case SelectionMode.Include:
                            // Returning from inside the using still disposes the Record. Since the
                            // state is unchanged, no undo entry or event follows.
                            if (element.Selected)
                                return false;
                            if (!element.Selectable)
                                return false;
                            element.Selected = true;
                            break;
                        case SelectionMode.Exclude:
                            if (!element.Selected)
                                return false;
                            element.Selected = false;
                            break;
                        case SelectionMode.Inverse:
                            if (!element.Selectable)
                                return false;
                            element.Selected = !element.Selected;
                            break;
                        // Promote makes the clicked element the only selected one.
                        case SelectionMode.Promote:
                            if (!element.Selectable)
                                return false;
                            foreach (var item in Elements)
                            {
                                if (item == element)
                                    item.Selected = true;
                                else
                                    item.Selected = false;
                            }
                            break;
                        default:
                            break;
                    }
                }
                // Sets the layout dirty after any selection attempt.
                ExpireLayout();
            }
            return true;
        }
        /// <summary>
        /// Selecting custom content clears every element flag within one recorded step, so undo
        /// restores the previous element selection.
        /// </summary>
        public void SelectCustom(Content customContent)
        {
            using (BeginRecord())
            {
                SelectedCustom = customContent;
                foreach (var element in Elements)
                    element.Selected = false;
            }
        }
        public void Select(Term term)
        {
            Select(Find(term));
        }
        public void Select(Spec spec)
        {
            Select(Find(spec));
        }
        public void Select(Topic topic)
        {
            Select(Find(topic));
        }
        /// <summary>
        /// Makes the element the only selection and drops any custom content, as one undoable step.
        /// </summary>
        private void Select(ListElement element)
        {
            if (element is null)
                return;
            using (BeginRecord())
            {
                SelectedCustom = null;
                foreach (var item in _list)
                {
                    if (element == item)
                        item.Selected = true;
                    else
                        item.Selected = false;
                }
            }
        }

        /// <summary>
        /// Clears custom content and all element flags as a single recorded change.
        /// </summary>
        public void UnselectAll()
        {
            using (BeginRecord())
            {
                SelectedCustom = null;
                foreach (var element in Elements)
                    element.Selected = false;
            }
        }

        public void Show(Term term)
        {
            Show(Find(term));
        }
        public void Show(Spec spec)
        {
            Show(Find(spec));
        }
        public void Show(Topic topic)
        {
            Show(Find(topic));
        }
        /// <summary>
        /// Expands every ancestor of the element, selects it alone, then scrolls so its middle
        /// moves toward the vertical center of the view.
        /// </summary>
        private void Show(ListElement element)
        {
            if (element is null)
                return;
            using (BeginRecord())
            {
                //find it
                int index = 0;
                for (; index < _list.Length; index++)
                {
                    if (_list[index] == element)
                    {
                        //expand parents
                        int depth = _list[index].Depth;
                        // Walks backward and expands each element shallower than the last ancestor
                        // found. Example: for a target at depth 2, the nearest earlier depth-1 row
                        // is expanded, then the nearest depth-0 row, where the walk stops.
                        for (int i = index - 1; i >= 0; i--)
                        {
                            if (_list[i].Depth < depth)
                            {
                                depth = _list[i].Depth;
                                _list[i].Expanded = true;
                            }
                            if (_list[i].Depth == 0)
                                break;
                        }
                        break;
                    }
                }
                // An element not found in the list changes nothing.
                if (index >= _list.Length)
                    return;

                SelectedCustom = null;
                foreach(var item in _list)
                    item.Selected = item == element;
                // Organise must run after the expansions so the ancestors' children become
                // visible.
                Organise();//because above
                ExpireLayout();
                // Layout is forced now so the Bounds heights read in the scroll loop below reflect
                // the new visibility.
                Layout(null);//because below

                //scroll to it
                float y = 0.0f;
                // y is the distance from the top of the list to the target's middle, counting only
                // visible rows.
                for (int i = 0; i < index; i++)
                {
                    if (!_list[i].Visible)
                        continue;
                    y += _list[i].Bounds.Height;
                }
                y += _list[index].Bounds.Height / 2.0f;
                // Shifts Offset by half the view height minus y, then marks the layout dirty again
                // for the next Draw.
                Offset = Offset + (-y + Bounds.Height / 2.0f);

                ExpireLayout();
            }
        }

        /// <summary>
        /// Marks or unmarks each selected element as important through ListElement. StoreTags is
        /// called once after the loop. The selection itself is not changed or recorded.
        /// </summary>
        public void TagImportant(bool state)
        {
            if (state)
            {
                foreach (var item in _list)
                {
                    if (item.Selected)
                        ListElement.MakeImportant(item);
                }
            }
            else
            {
                foreach (var item in _list)
                {
                    if (item.Selected)
                        ListElement.MakeTrivial(item);
                }
            }
            ListElement.StoreTags();
        }

        /// <summary>
        /// Does the same as TagImportant for the interesting mark.
        /// </summary>
        public void TagInteresting(bool state)
        {
            if (state)
            {
                foreach (var item in _list)
                {
                    if (item.Selected)
                        ListElement.MakeInteresting(item);
                }
            }
            else
            {
                foreach (var item in _list)
                {
                    if (item.Selected)
                        ListElement.MakeBoring(item);
                }
            }
            ListElement.StoreTags();
        }

        #endregion

        /// <summary>
        /// Records the selection state of the list.
        /// </summary>
        private Record BeginRecord(bool updateUndo = true)
        {
            // Callers wrap mutations in a using block. The snapshot is taken here and compared
            // when the block ends. Passing false skips the undo push but still raises the event.
            return new Record(this, updateUndo);
        }

        /// <summary>
        /// Lightweight snapshot of selection state.
        /// </summary>
        private sealed class State : IEquatable<State>
        {
            /// <summary>
            /// Empty when the snapshot holds custom content.
            /// </summary>
            private readonly HashSet<Guid> _ids = new HashSet<Guid>();

            public State(IEnumerable<Guid> ids)
            {
                _ids.UnionWith(ids);
                CustomContent = null;
            }

            public State(Content customContent)
            {
                CustomContent = customContent;
            }

            public Content CustomContent { get; }
            public IEnumerable<Guid> Ids => _ids;
            public bool Selects(Guid id) => _ids.Contains(id);

            public override int GetHashCode()
            {
                return _ids.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return obj is State other && Equals(other);
            }

            /// <summary>
            /// Two id-based snapshots are equal when their id sets match regardless of order. If
            /// either holds custom content, only the contents are compared with ==, so a custom
            /// snapshot never equals an id snapshot.
            /// </summary>
            public bool Equals(State other)
            {
                if (CustomContent is null && other.CustomContent is null)
                    return _ids.SetEquals(other._ids);
                return CustomContent == other.CustomContent;
            }
        }

        /// <summary>
        /// Allow a state to be put on the undo stack at the end of the 'using' block.
        /// Also invokes a changed event if the state changed.
        /// </summary>
        private sealed class Record : IDisposable
        {
            private readonly ContentList _list;
            private readonly bool _recordUndo;

            public Record(ContentList list, bool recordUndo)
            {
                _list = list;
                _recordUndo = recordUndo;
                // Captured at construction, so it is the state before the body of the using block
                // runs.
                Before = list.CurrentState;
            }

            public State Before { get; }

            public void Dispose()
            {
                var current = _list.CurrentState;
                // Unchanged state means no undo entry and no SelectionChanged event, which makes
                // no-op picks silent.
                if (Before.Equals(current))
                    return;

                if (_recordUndo)
                {
                    _list._undo.Push(Before);
                    // A new change discards the redo history.
                    _list._redo.Clear();
                }
                _list.SelectionChanged?.Invoke(_list, EventArgs.Empty);
            }
        }

        public bool CanUndo => _undo.Count > 0;
        public bool CanRedo => _redo.Count > 0;

        /// <summary>
        /// Saves the current state for Redo, then restores the last recorded state without
        /// recording it again.
        /// </summary>
        public void Undo()
        {
            if (CanUndo)
            {
                _redo.Push(CurrentState);
                var undo = _undo.Pop();
                Reinstate(undo);
            }
        }

        /// <summary>
        /// Mirror of Undo: the current state goes back onto the undo stack.
        /// </summary>
        public void Redo()
        {
            if (CanRedo)
            {
                _undo.Push(CurrentState);
                var redo = _redo.Pop();
                Reinstate(redo);
            }
        }

        /// <summary>
        /// Runs with recording off so the undo and redo stacks are managed only by Undo and Redo.
        /// SelectionChanged is still raised when the state differs.
        /// </summary>
        private void Reinstate(State state)
        {
            using (BeginRecord(false))
            {
                SelectedCustom = state.CustomContent;
                if (state.CustomContent is null)
                {
                    foreach (var item in _list)
                        item.Selected = state.Selects(item.Id);
                }
                else
                {
                    foreach (var item in _list)
                        item.Selected = false;
                }
            }
        }

        /// <summary>
        /// Brings the layout up to date, then paints the visible rows that overlap Bounds
        /// vertically.
        /// </summary>
        public void Draw(Eto.Drawing.Context context)
        {
            Layout(context);

            float top = Bounds.Top;
            float bottom = Bounds.Bottom;
            for (int i = 0; i < _list.Length; i++)
            {
                var element = _list[i];

                //do not render if safe to do so
                if (!element.Visible)
                    continue;
                // Rows entirely above the view are skipped.
                if (element.Bounds.Bottom < top)
                    continue;
                // Visible rows are stacked downward in array order, so once a row starts below the
                // view, all later rows do too.
                if (element.Bounds.Top > bottom)
                    break;

                //render this element
                DrawElement(context, element);
            }
        }

        private void DrawElement(Eto.Drawing.Context context, ListElement element)
        {
            DrawElementBack(context, element);
            DrawElementFore(context, element);
        }

        /// <summary>
        /// Paints a row's chrome. A filled polygon fills the select column, and its right edge gets
        /// a rightward arrow notch when the row is selected. The expand column gets a coloured
        /// block, the content area gets the control colour, and the row also gets edge lines, a
        /// plus/minus, tag marks, a border and shadows.
        /// </summary>
        private void DrawElementBack(Eto.Drawing.Context context, ListElement element)
        {
            var selectBox = element.SelectBox;
            var expandBox = element.ExpandBox;

            //create "toggle bar" shape
            Eto.Drawing.PointF[] selector = new[]
            {
                selectBox.TopRight,
                selectBox.BottomRight
            };
            if (element.Selected)
            {
                var middle = selectBox.MiddleRight;
                var turnUp = middle.Move(0, -6);
                var arrow = middle.Move(6, 0);
                var turnDown = middle.Move(0, +6);
                // The notch points are inserted between the top-right and bottom-right corners,
                // giving a 6 px arrow at the vertical middle of the right edge.
                selector = selector.Insert(1, turnUp, arrow, turnDown);
            }
            // Closing through the left corners turns the right-edge line into a fillable polygon.
            // The unclosed selector line is what gets stroked as the border.
            var right = selector.Append(selectBox.BottomLeft, selectBox.TopLeft);

            //draw the frame
            context.Graphics.FillRectangle(element.Colour, element.ExpandBox);
            context.Graphics.FillRectangle(Eto.Drawing.SystemColors.Control, element.ContentBox);
            context.Graphics.FillPolygon(element.Colour, right);

            //draw a glowing edge 
            DrawElementEdge(context, element);

            //draw a plus-minus
            DrawElementPlus(context, element);

            //draw icon and marks if at the right level
            bool imp = ListElement.IsImportant(element);
            bool hint = ListElement.IsInteresting(element);
            if (imp || hint)
            {
                var icon = element.ContentBox;
                // A 6×20 slot, vertically centered, whose right edge is 2 px in from the content
                // box's right side.
                icon = new Eto.Drawing.RectangleF(icon.Right - 8.0f, icon.Top + 0.5f * icon.Height - 10.0f, 6.0f, 20.0f);
                if (element.Icon != null)
                    icon = icon.Move(-26, 0);
                if (imp)
                {
                    var ic = new IconContext(context, icon, Eto.Drawing.SystemColors.Control);
                    _important.Draw(ic);
                    // The important mark takes the rightmost slot, and the interesting mark is
                    // drawn one slot width plus 2 px further left.
                    icon = icon.Move(-icon.Width - 2, 0);
                }
                if (hint)
                {
                    var ic = new IconContext(context, icon, Eto.Drawing.SystemColors.Control);
                    _interesting.Draw(ic);
                }
            }

            //draw a line around the frame
            using (var border = new Eto.Drawing.Pen(element.Colour.Darken(0.5f), 2.0f))
            {
                border.LineCap = Eto.Drawing.PenLineCap.Round;
                border.LineJoin = Eto.Drawing.PenLineJoin.Round;
                // Only the right-hand selector line (with the notch when selected) is outlined, in
                // the element colour darkened.
                context.Graphics.DrawLines(border, selector);
            }

            //shadow right
            var edge = expandBox.Edge(Extensions.RectangleEdge.Right, true);
            context.Graphics.DrawEdgeShadow(edge, 12, new Eto.Drawing.Color(0f, 0f, 0f, 0.30f));
            //shadow left
            edge = selectBox.Edge(Extensions.RectangleEdge.Left, true);
            context.Graphics.DrawEdgeShadow(edge, 8, new Eto.Drawing.Color(0f, 0f, 0f, 0.30f));
        }

        /// <summary>
        /// Draws a faint 1 px highlight just inside the top edge and a faint shadow along the
        /// bottom, without reaching across the expand column.
        /// </summary>
        private void DrawElementEdge(Eto.Drawing.Context context, ListElement element)
        {
            var bounds = element.Bounds;
            bounds.Width -= ExpandColumn;
            //light catch the top
            using (var pen = new Eto.Drawing.Pen(new Eto.Drawing.Color(1, 1, 1, 0.05f), 1.0f))
                context.Graphics.DrawLine(pen, bounds.TopLeft.Move(0, 1), bounds.TopRight.Move(0, 1));
            //shadow catch the bottom
            using (var pen = new Eto.Drawing.Pen(new Eto.Drawing.Color(0, 0, 0, 0.05f), 1.0f))
                context.Graphics.DrawLine(pen, bounds.BottomLeft.Move(0, -1), bounds.BottomRight);
        }

        /// <summary>
        /// Draws a minus on expanded rows and a plus on collapsed ones: the horizontal bar is
        /// always drawn, the vertical one only when collapsed.
        /// </summary>
        private void DrawElementPlus(Eto.Drawing.Context context, ListElement element)
        {
            if (!element.Expandable)
                return;
            using (var pen = new Eto.Drawing.Pen(Eto.Drawing.Colors.White, 2.0f))
            {
                pen.LineCap = Eto.Drawing.PenLineCap.Round;

                var center = element.ExpandBox.Center.Move(-0.5f, -0.5f);
                context.Graphics.DrawLine(
                    pen,
                    center.Move(-3, 0), center.Move(+3, 0)
                );
                if (!element.Expanded)
                {
                    context.Graphics.DrawLine(
                        pen,
                        center.Move(0, -3), center.Move(0, +3)
                    );
                }
            }
        }

        private void DrawElementFore(Eto.Drawing.Context context, ListElement element)
        {
            //spread out the box
            var box = element.ContentBox;
            // Insets the text box, reserving extra room on one side when the element has an icon
            // so the text stops short of the 24 px icon drawn past the box's right middle.
            box = box.AdjustSides(-4f, 0f, element.Icon == null ? -2 : -26, 0f);

            // Depth-0 rows are bold, deeper expandable rows italic, and other rows regular.
            Eto.Drawing.FontStyle style = default;
            if (element.Depth == 0)
                style = Eto.Drawing.FontStyle.Bold;
            if (element.Depth > 0 && element.Expandable)
                style |= Eto.Drawing.FontStyle.Italic;

            // Selectable rows use the normal text colour. Non-selectable rows use the element
            // colour.
            var text = element.Selectable ? Eto.Drawing.SystemColors.ControlText : element.Colour;
            context.Graphics.DrawTextInFrame(Eto.Drawing.StandardFonts.Sans(Eto.Drawing.FontSize.Normal, style),
                text, element.Text, box, Eto.Forms.TextAlignment.Left);

            if (element.Icon != null)
            {
                var icon = Eto.Drawing.RectangleF.FromCenter(box.MiddleRight.Move(13, 0), new Eto.Drawing.SizeF(24, 24));
                var iconContext = new IconContext(context, icon, Eto.Drawing.SystemColors.Control);
                element.Icon.Draw(iconContext);
            }
        }

        /// <summary>
        /// Lazily yields the Id of each selected element, in list order.
        /// </summary>
        private IEnumerable<Guid> Ids()
        {
            foreach (var item in _list)
            {
                if (item.Selected)
                    yield return item.Id;
            }
        }
    }
}
