namespace Rhino.Runtime.Code.Editor.Aspects;

using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

/// <summary>
/// Provides an aspect that represents the options currently in use by the <i>RhinoCode</i> editor.
/// </summary>
/// <typeparam name="TGroup">Specifies the base type used for all option groups.</typeparam>
/// <typeparam name="TGeneral">Specifies the type of the editor's general options group.</typeparam>
/// <typeparam name="TLanguage">Specifies the type, if any, of each extended language-specific options group.</typeparam>
/// <typeparam name="TKeys">Specifies the type of the editor's key mapping options group.</typeparam>
public abstract class OptionsAspect<TGroup, TGeneral, TLanguage, TKeys>
    : ChoiceListAspect<OptionsAspect<TGroup, TGeneral, TLanguage, TKeys>.SortedGroups, TGroup, TGroup>, IOptionsAspect
    where TGroup : IOptionsGroupAspect
    where TGeneral : TGroup, IGeneralOptionsAspect
    where TLanguage : TGroup, ILanguageOptionsAspect
    where TKeys : TGroup, IKeyOptionsAspect
{
    /// <summary>
    /// Orders option groups for the settings pages: two language groups compare by their language
    /// specs, and every other pair compares by the order read from its group-order attribute.
    /// </summary>
    public class GroupComparer : IComparer<TGroup>
    {
        protected readonly IComparer<LanguageSpec> m_comparer;
        /// <summary>
        /// Lists the three group kinds; Compare never reads this array, so changing it does not
        /// change the sort order.
        /// </summary>
        protected readonly Type[] m_groups = [
            typeof(TGeneral),
            typeof(TKeys),
            typeof(TLanguage)
        ];
        public GroupComparer(IComparer<LanguageSpec> comparer)
            => m_comparer = comparer;
        public virtual int Compare(TGroup? x, TGroup? y)
        {
            // Only when both sides are language groups are they ordered by the language comparer;
            // a mix of a language group and a general or key group falls through to the attribute
            // order.
            if (x is TLanguage xp && y is TLanguage yp)
            {
                return m_comparer.Compare(xp.LanguageSpec, yp.LanguageSpec);
            }

            int xo = GroupOrderAttribute.GetOrder(x);
            int yo = GroupOrderAttribute.GetOrder(y);

            return xo.CompareTo(yo);
        }
    }
    /// <summary>
    /// A list of option groups that re-sorts itself after every add or reset, so any index a caller
    /// held can point to a different group once items arrive.
    /// </summary>
    public class SortedGroups
        : ListProxy<List<TGroup>, TGroup>,
        IListAspectList<TGroup>
    {
        /// <summary>
        /// Tracks the comparer used to sort the groups.
        /// </summary>
        protected readonly IComparer<TGroup>? m_comparer;

        /// <summary>
        /// Gets the number of items in this collection.
        /// </summary>
        public int Count => m_items.Count;
        /// <summary>
        /// Gets or sets the item at the specified index.
        /// </summary>
        public TGroup this[int index] { get => m_items[index]; set => m_items[index] = value; }
        /// <summary>
        /// Gets a value indicating whether this collection is read-only.
        /// </summary>
        public bool IsReadOnly { get; } = true;
        /// <summary>
        /// Occurs when the items collection changes.
        /// </summary>
        public event NotifyCollectionChangedEventHandler? CollectionChanged;
        /// <summary>
        /// Occurs when items in the collection have been reordered.
        /// </summary>
        public event EventHandler? CollectionReordered;

        /// <summary>
        /// Initializes a new instance of the <see cref="SortedGroups"/>
        /// class that uses the specified <paramref name="comparer"/>
        /// to maintain the sort order of the collection.
        /// </summary>
        /// <param name="comparer">The comparer used to sort the collection.</param>
        public SortedGroups(IComparer<TGroup>? comparer)
            : base(new())
        {
            // A null comparer turns off sorting, and then items stay in the order they were added.
            m_comparer = comparer;
        }

        /// <summary>
        /// Gets the index of the specified item.
        /// </summary>
        /// <param name="item">The item whose index to get.</param>
        /// <returns>
        /// The index of the specified item, or <c>-1</c>
        /// if the item cannot be found in the collection.
        /// </returns>
        public int IndexOf(TGroup item)
            => m_items.IndexOf(item);
        /// <summary>
        /// Determines whether the list contains the specified item.
        /// </summary>
        /// <param name="item">The item to find the presence of.</param>
        /// <returns>
        /// <c>true</c> if the list contains the <paramref name="item"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(TGroup item)
            => m_items.Contains(item);
        /// <summary>
        /// Determines whether the collection contains an item at
        /// the specified <paramref name="index"/>.
        /// </summary>
        /// <param name="index">The zero based index of the item</param>
        /// <returns>
        /// <c>true</c> if the collection contains an item at the
        /// index specified; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsIndex(int index)
            => index >= 0 && index < m_items.Count;
        /// <summary>
        /// Tries to get the item at the specified index.
        /// </summary>
        /// <param name="index">The index to get the item from.</param>
        /// <param name="item">The item at the specified index, if successful.</param>
        /// <returns>
        /// <c>true</c> if successful; otherwise, <c>false</c>.
        /// </returns>
        public bool TryGetItemAt(int index, out TGroup? item)
        {
            // The out value is default whenever the index is outside the list.
            item = default;

            if (ContainsIndex(index))
            {
                item = this[index];
                return true;
            }

            return false;
        }
        /// <summary>
        /// Performs the specified <paramref name="action"/> on
        /// each item currently in the enumerable.
        /// </summary>
        /// <param name="action">The action to perform on each item.</param>
        public void ForEach(Action<TGroup?> action)
        {
            foreach (var item in m_items)
                action(item);
        }
        /// <summary>
        /// Adds the specified <paramref name="item"/> to the end of this collection.
        /// </summary>
        /// <param name="item">The item to be added.</param>
        public void Add(TGroup item)
        {
            // The item is appended and then sorted, so its final index is decided by the comparer,
            // not by its position in the call.
            m_items.Add(item);

            // Sorting happens before any notification, so listeners always see the list already in
            // order.
            TrySortGroups();

            OnCollectionCountChanged();
            OnCollectionItemsChanged();
            // The Add event carries no index, because the item's position is only known after the
            // sort.
            OnCollectionChanged(new(NotifyCollectionChangedAction.Add, item));
        }
        /// <summary>
        /// Inserts the specified <paramref name="item"/> at the <paramref name="index"/> specified.
        /// </summary>
        /// <param name="index">The zero-based index of where to add the item.</param>
        /// <param name="item">The item to be added.</param>
        public void Insert(int index, TGroup item)
        {
            // The index is ignored: the item goes through Add and its place comes from the sort
            // order.
            this.Add(item);
        }
        /// <summary>
        /// Adds the specified <paramref name="items"/> to this collection.
        /// </summary>
        /// <param name="items">The items to be added.</param>
        public void AddMany(IEnumerable<TGroup> items)
        {
            // The input is copied once so a lazy enumerable is read only one time, and the same
            // items are both added and reported.
            var itemsList = items.ToArray();

            m_items.AddRange(itemsList);

            TrySortGroups();

            OnCollectionCountChanged();
            OnCollectionItemsChanged();
            OnCollectionChanged(new(NotifyCollectionChangedAction.Add, itemsList));
        }
        /// <summary>
        /// Overwrites an item currently exiting in the collection with a new item.
        /// </summary>
        /// <param name="oldItem">The item to be replaced.</param>
        /// <param name="newItem">The item to replace the <paramref name="oldItem"/> with.</param>
        public void Replace(TGroup oldItem, TGroup newItem)
        {
            // Only the first match is replaced, and in place without re-sorting, so a new item
            // that sorts differently stays at the old item's index.
            var i = m_items.IndexOf(oldItem);
            if (i >= 0)
            {
                m_items.RemoveAt(i);
                m_items.Insert(i, newItem);

                OnCollectionItemsChanged();
                OnCollectionChanged(new(NotifyCollectionChangedAction.Replace, oldItem, newItem, i));
            }
        }
        /// <summary>
        /// Removes an item in the old position, and inserts the new item in the new position.
        /// </summary>
        /// <param name="oldItem">The item to be replaced.</param>
        /// <param name="newItem">The item to replace the <paramref name="oldItem"/> with.</param>
        /// <param name="newIndex">The zero-based index of the <paramref name="newItem"/> item.</param>
        public void ReplaceMove(TGroup oldItem, TGroup newItem, int newIndex)
            => Replace(oldItem, newItem);
        /// <summary>
        /// Removes all the items currently in this collection, and replaces them with the specified <paramref name="newItem"/>.
        /// This method is useful when it is known that only one item needs to be in the list at a time.
        /// </summary>
        /// <param name="newItem">The item to represents all the items cleared from the collection.</param>
        public void ReplaceAny(TGroup newItem)
        {
            // The old items are copied before clearing so the Remove event can report them.
            var itemsList = m_items.ToArray();

            m_items.Clear();

            OnCollectionCountChanged();
            OnCollectionItemsChanged();
            // Listeners get two separate steps here: first a Remove for every old item, then an
            // Add for the new one. While the list is empty between them, Count is zero.
            OnCollectionChanged(new(NotifyCollectionChangedAction.Remove, itemsList));

            m_items.Add(newItem);

            TrySortGroups();

            OnCollectionCountChanged();
            OnCollectionItemsChanged();
            OnCollectionChanged(new(NotifyCollectionChangedAction.Add, new[] { newItem }));
        }
        /// <summary>
        /// Removes all the items currently in this collection, and replaces them
        /// with the specified <paramref name="items"/>. This method is useful when
        /// it is known that only one item needs to be in the list at a time.
        /// </summary>
        /// <param name="items">The items to represents all the items cleared from the collection.</param>
        public void ReplaceAny(IEnumerable<TGroup> items)
        {
            var oldItems = m_items.ToArray();
            var itemsList = items.ToArray();

            m_items.Clear();

            OnCollectionCountChanged();
            OnCollectionItemsChanged();
            OnCollectionChanged(new(NotifyCollectionChangedAction.Remove, oldItems));

            m_items.AddRange(itemsList);

            TrySortGroups();

            OnCollectionCountChanged();
            OnCollectionItemsChanged();
            OnCollectionChanged(new(NotifyCollectionChangedAction.Add, itemsList));
        }
        /// <summary>
        /// Moves an item from an old position to a new position at the specified indices.
        /// </summary>
        /// <param name="oldIndex">The zero-based index of the <i>old</i> item.</param>
        /// <param name="newIndex">The zero-based index of the <i>new</i> item.</param>
        public void Move(int oldIndex, int newIndex)
        {
        }
        /// <summary>
        /// Removes the first instance of the specified <paramref name="item"/> from the collection.
        /// </summary>
        /// <param name="item">The item to be removed.</param>
        /// <returns>
        /// <c>true</c> if the item was found in the collection and subsequently removed;
        /// otherwise, <c>false</c>.
        /// </returns>
        public bool Remove(TGroup item)
        {
            if (m_items.Remove(item))
            {
                OnCollectionCountChanged();
                OnCollectionItemsChanged();
                OnCollectionChanged(new(NotifyCollectionChangedAction.Remove, new[] { item }));
                return true;
            }

            return false;
        }
        /// <summary>
        /// Removes the item at the specified <paramref name="index"/> from the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the item to be removed.</param>
        public void RemoveAt(int index)
        {
            if (ContainsIndex(index))
            {
                var item = m_items[index];

                m_items.RemoveAt(index);

                OnCollectionCountChanged();
                OnCollectionItemsChanged();
                OnCollectionChanged(new(NotifyCollectionChangedAction.Remove, new[] { item }));
            }
        }
        /// <summary>
        /// Removes all items in the specified <paramref name="items"/> enumerable from this collection.
        /// </summary>
        /// <param name="items">An enumerable of items to be removed.</param>
        public void RemoveMany(IEnumerable<TGroup> items)
        {
            var cache = new List<TGroup>();
            // The input is copied first so the caller may pass this same list without it changing
            // under the loop. Items not in the list are skipped, and if a value appears twice in
            // the input, two occurrences are removed.
            foreach (var item in items.ToArray())
            {
                int itemIndex = m_items.IndexOf(item);
                if (itemIndex >= 0)
                {
                    m_items.RemoveAt(itemIndex);
                    cache.Add(item);
                }
            }

            // No event is raised when nothing was removed.
            if (cache.Any())
            {
                OnCollectionCountChanged();
                OnCollectionItemsChanged();
                OnCollectionChanged(new(NotifyCollectionChangedAction.Remove, cache));
            }
        }
        /// <summary>
        /// Removes any item in this collection. This operation clears the
        /// collection of all its items.
        /// </summary>
        public void RemoveAny()
        {
            var itemsList = m_items.ToArray();

            m_items.Clear();

            OnCollectionCountChanged();
            OnCollectionItemsChanged();
            OnCollectionChanged(new(NotifyCollectionChangedAction.Remove, itemsList));
        }
        /// <summary>
        /// Clears the collection of all items.
        /// </summary>
        public void Reset()
        {
            // A Reset event is raised even when the list was already empty.
            m_items.Clear();

            OnCollectionCountChanged();
            OnCollectionItemsChanged();
            OnCollectionChanged(new(NotifyCollectionChangedAction.Reset));
        }
        /// <summary>
        /// Clears the collection and resets all items to the specified <paramref name="newItem"/>.
        /// </summary>
        /// <param name="newItem">The item to reset the collection with.</param>
        public void Reset(TGroup newItem)
        {
            m_items.Clear();
            m_items.Add(newItem);

            TrySortGroups();

            OnCollectionCountChanged();
            OnCollectionItemsChanged();
            OnCollectionChanged(new(NotifyCollectionChangedAction.Reset));
        }
        /// <summary>
        /// Clears the collection and resets all items with the specified <paramref name="items"/>.
        /// </summary>
        /// <param name="items">The items to reset the collection with.</param>
        public void Reset(IEnumerable<TGroup> items)
        {
            m_items.Clear();
            // The items are added as given, without a copy, so a lazy enumerable is read only once
            // here.
            m_items.AddRange(items);

            TrySortGroups();

            OnCollectionCountChanged();
            OnCollectionItemsChanged();
            OnCollectionChanged(new(NotifyCollectionChangedAction.Reset));
        }
        /// <summary>
        /// Removes all items in the list.
        /// </summary>
        public void Clear()
            => RemoveAny();
        /// <summary>
        /// Copies all items of this collection to the specified <paramref name="array"/>,
        /// beginning at the specified <paramref name="arrayIndex"/>.
        /// </summary>
        /// <param name="array">
        /// The array to receive the copy of the items from this collection. Must be
        /// at least the size of, or larger than, the number of items in this collection.
        /// </param>
        /// <param name="arrayIndex">
        /// The index in the <paramref name="array"/> to start inserting items at. The
        /// items will be inserted into the array until the array is full.
        /// </param>
        public void CopyTo(TGroup[] array, int arrayIndex)
            => m_items.CopyTo(array, arrayIndex);
        /// <summary>
        /// The non-generic enumerator goes through to the list's own enumerator, just like the
        /// generic one.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            => GetEnumerator();
        /// <summary>
        /// Returns an enumerator that can iterate through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        public new IEnumerator<TGroup> GetEnumerator()
            => m_items.GetEnumerator();

        /// <summary>
        /// Raises the property changed notification for <see cref="Count"/>.
        /// </summary>
        protected void OnCollectionCountChanged()
            => OnPropertyChanged(nameof(Count));
        /// <summary>
        /// "Item[]" is the property name that binding listeners expect for a change to the
        /// indexer's contents.
        /// </summary>
        protected void OnCollectionItemsChanged()
            => OnPropertyChanged("Item[]");
        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
            => CollectionChanged?.Invoke(this, args);
        /// <summary>
        /// Sorts with the comparer and raises CollectionReordered even when the order did not
        /// change, so the owner clears its selected index after every sorted add or reset.
        /// </summary>
        protected void TrySortGroups()
        {
            if (m_comparer is null)
                return;

            // List.Sort is not stable, so groups that compare as equal can swap places from one
            // sort to the next.
            m_items.Sort(m_comparer);

            CollectionReordered?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Raised with Changed for override and group edits and with Applied after ApplyChanges; group
    /// events are forwarded only while m_bubbleGroupChanged is true.
    /// </summary>
    public event AspectEventHandler<IOptionsAspect, OptionsChangedArgs>? Changed;
    /// <summary>
    /// Tracks the editor messages currently being tracked.
    /// </summary>
    public MessageStack Messages { get; protected set; } = new();

    /// <summary>
    /// Gets the title of the options page.
    /// </summary>
    public string Title
    {
        // A null title is stored as an empty string, and no event is raised unless the value
        // really changes.
        get => m_title; protected set
        {
            var value_ = value ?? string.Empty;
            if (m_title != value_)
            {
                m_title = value_;
                OnPropertyChanged();
            }
        }
    }
    /// <summary>
    /// Gets or sets a value indicating whether to show white spaces.
    /// </summary>
    public bool? ShowWhiteSpaces
    {
        // A null override means "not overridden", so the merged options keep the general or
        // language value.
        get => m_overridesOptions.WhiteSpaces;
        set
        {
            if (m_overridesOptions.WhiteSpaces != value)
            {
                m_overridesOptions.WhiteSpaces = value;
                OnPropertyChanged();
                OnOptionsChanged(OptionsChangedArgs.Changed);
            }
        }
    }
    /// <summary>
    /// Gets or sets a value indicating whether to show line numbers.
    /// </summary>
    public bool? ShowLineNumbers
    {
        get => m_overridesOptions.LineNumbers;
        set
        {
            if (m_overridesOptions.LineNumbers != value)
            {
                m_overridesOptions.LineNumbers = value;
                OnPropertyChanged();
                OnOptionsChanged(OptionsChangedArgs.Changed);
            }
        }
    }
    /// <summary>
    /// Gets or sets a value indicating whether to show the minimap.
    /// </summary>
    public bool? ShowMiniMap
    {
        get => m_overridesOptions.MiniMap;
        set
        {
            if (m_overridesOptions.MiniMap != value)
            {
                m_overridesOptions.MiniMap = value;
                OnPropertyChanged();
                OnOptionsChanged(OptionsChangedArgs.Changed);
            }
        }
    }
    /// <summary>
    /// Gets or sets a value indicating whether the word-based-completion should be active.
    /// </summary>
    public bool? ShowWordBasedCompletion
    {
        // CompleteOptions is replaced with a changed copy instead of being edited in place, so an
        // instance already given out by an earlier merge is not changed under its holder.
        get => m_overridesOptions.CompleteOptions.WordBased;
        set
        {
            if (m_overridesOptions.CompleteOptions.WordBased != value)
            {
                var copy = new CompleteOptions(m_overridesOptions.CompleteOptions);
                copy.WordBased = value;
                var swap = copy;

                m_overridesOptions.CompleteOptions = swap;

                OnPropertyChanged();
                OnOptionsChanged(OptionsChangedArgs.Changed);
            }
        }
    }
    /// <summary>
    /// Gets or sets a value indicating whether the nested completion should be active.
    /// </summary>
    public bool? ShowNestedCompletion
    {
        get => m_overridesOptions.CompleteOptions.Nested;
        set
        {
            if (m_overridesOptions.CompleteOptions.Nested != value)
            {
                var copy = new CompleteOptions(m_overridesOptions.CompleteOptions);
                copy.Nested = value;
                var swap = copy;

                m_overridesOptions.CompleteOptions = swap;

                OnPropertyChanged();
                OnOptionsChanged(OptionsChangedArgs.Changed);
            }
        }
    }
    /// <summary>
    /// Gets or sets a value indicating whether the snippets completion should be active.
    /// </summary>
    public bool? ShowSnippetsCompletion
    {
        get => m_overridesOptions.CompleteOptions.Snippets;
        set
        {
            if (m_overridesOptions.CompleteOptions.Snippets != value)
            {
                var copy = new CompleteOptions(m_overridesOptions.CompleteOptions);
                copy.Snippets = value;
                var swap = copy;

                m_overridesOptions.CompleteOptions = swap;

                OnPropertyChanged();
                OnOptionsChanged(OptionsChangedArgs.Changed);
            }
        }
    }

    //// these fields are tracked to smoothen out equality-checks ////

    protected string m_title = string.Empty;
    /// <summary>
    /// When false, change events from the groups are dropped, so a bulk apply, reset or skip does
    /// not raise one event per group.
    /// </summary>
    protected bool m_bubbleGroupChanged = true;
    /// <summary>
    /// These are temporary display and completion overrides, merged last so they win over the
    /// general and language settings until ApplyChanges clears them.
    /// </summary>
    protected EditorOptions m_overridesOptions = EditorOptions.Empty;
    protected EditorTheme m_overridesTheme = EditorTheme.Empty;

    /// <summary>
    /// Gets the general options aspect for the editor.
    /// </summary>
    IGeneralOptionsAspect IOptionsAspect.GeneralOptionsAspect => (IGeneralOptionsAspect)GeneralOptionsAspect;
    /// <summary>
    /// Gets the general options aspect for the editor.
    /// </summary>
    public TGeneral GeneralOptionsAspect { get; protected set; }

    /// <summary>
    /// Gets the keys options aspect for the editor.
    /// </summary>
    IKeyOptionsAspect IOptionsAspect.KeyOptionsAspect => (IKeyOptionsAspect)KeyOptionsAspect;
    /// <summary>
    /// Gets the keys options aspect for the editor.
    /// </summary>
    public TKeys KeyOptionsAspect { get; protected set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="OptionsAspect{TGroup, TGeneral, TLanguage, TKeys}"/> class.
    /// </summary>
    /// <param name="generalOptions">The general options aspect for the editor.</param>
    /// <param name="keysOptions">The keymap options aspect for the editor.</param>
    /// <param name="comparer">The comparer used to sort the <see cref="TGroup"/> items.</param>
    protected OptionsAspect(TGeneral generalOptions, TKeys keysOptions, IComparer<TGroup> comparer)
        : base(new(comparer), defaultIndex: 0)
    {
        // Each group is hooked up before it is stored, so its Messages is shared with this aspect
        // from the start.
        BeginOptionsGroupEvents(generalOptions);
        GeneralOptionsAspect = generalOptions;

        BeginOptionsGroupEvents(keysOptions);
        KeyOptionsAspect = keysOptions;

        // These adds go through the sorted list, but the reorder handler is attached only later,
        // so the sorts done while building raise no selection reset.
        m_items.Add(generalOptions);
        m_items.Add(keysOptions);
        // Adds a group for every registered text-editor language that does not have one yet.
        AppendRegisteredLanguageOptions(m_items);

        m_items.CollectionReordered += OnItemsCollectionReorderd;
        // Languages registered after this point get their own group through
        // OnLanguageEntryRegistered.
        RhinoCode.Languages.RegisteredEntry += OnLanguageEntryRegistered;
    }

    IEnumerable<IOptionsGroupAspect> IListAspect<IOptionsGroupAspect>.CastEnumerable()
        => CastEnumerable().Cast<IOptionsGroupAspect>();
    /// <summary>
    /// Gets all the items in this list.
    /// </summary>
    /// <returns>An enumerable containing all the items in this list.</returns>
    IEnumerable<IOptionsGroupAspect> IListAspect<IOptionsGroupAspect>.GetItems()
        => m_items.Cast<IOptionsGroupAspect>();
    /// <summary>
    /// Gets the options group item at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index of the item to get.</param>
    /// <returns>The item at the specified index; or <c>null</c> if no such item exists.</returns>
    IOptionsGroupAspect? IListAspect<IOptionsGroupAspect>.GetItemAt(int index)
        => GetItemAt(index);

    /// <summary>
    /// Gets the currently selected item in this list.
    /// </summary>
    IOptionsGroupAspect? IChoiceListAspect<IOptionsGroupAspect>.Current => Current;
    /// <summary>
    /// Narrows the typed current item to the interface type. The out value is null when nothing is
    /// selected.
    /// </summary>
    bool IChoiceListAspect<IOptionsGroupAspect>.TryGetCurrent(out IOptionsGroupAspect? item)
    {
        item = null;
        if (TryGetCurrent(out TGroup? current))
        {
            item = current;
            return true;
        }

        return false;
    }

    ILanguageOptionsAspect IOptionsAspect.Adopt(LanguageSpec spec)
        => Adopt(spec);
    /// <summary>
    /// Returns the existing group for the spec if there is one; otherwise creates, hooks up and
    /// adds a new group, which then moves into its sorted place.
    /// </summary>
    public TLanguage Adopt(LanguageSpec spec)
        => TryAdopt(m_items, spec)!;

    /// <summary>
    /// Unhooks, removes and disposes the matching language group. Returns false when no group
    /// matches.
    /// </summary>
    public bool TryDrop(LanguageSpec spec)
        => TryDrop(m_items, spec);

    bool IOptionsAspect.TryFind(LanguageSpec spec, out ILanguageOptionsAspect? options)
    {
        options = default;

        // The static TryFind is used because an instance method of the same name exists as well.
        if (OptionsAspect<TGroup, TGeneral, TLanguage, TKeys>.TryFind(m_items, spec, out TLanguage? current))
        {
            options = current;
            return true;
        }

        return false;
    }
    public bool TryFind(LanguageSpec spec, out TLanguage? options)
        => OptionsAspect<TGroup, TGeneral, TLanguage, TKeys>.TryFind(m_items, spec, out options);

    /// <summary>
    /// Matching uses LanguageSpec.Matches, so a spec can match a group whose spec is not exactly
    /// equal to it.
    /// </summary>
    public bool Adopts(LanguageSpec spec)
        => OptionsAspect<TGroup, TGeneral, TLanguage, TKeys>.TryFind(m_items, spec, out _);

    /// <summary>
    /// Merges the layers with ^ in this order: general, then the language group if one is found,
    /// then the temporary overrides. Later layers are applied on top, and a spec with no group
    /// skips the middle layer.
    /// </summary>
    public EditorOptions GetEditorOptions(LanguageSpec spec)
    {
        var generalOptions = GeneralOptionsAspect.GetEditorOptions();

        if (TryFindOptions(spec, out var languageOptions))
        {
            return generalOptions
                 ^ languageOptions.GetEditorOptions()
                 ^ m_overridesOptions
                 ;
        }

        return generalOptions
             ^ m_overridesOptions
             ;
    }

    /// <summary>
    /// Builds the theme in the same layered order as the options: general, then language, then
    /// overrides.
    /// </summary>
    public EditorTheme GetEditorTheme(LanguageSpec spec)
    {
        var generalOptions = GeneralOptionsAspect.GetEditorTheme();

        if (TryFindOptions(spec, out var languageOptions))
        {
            return generalOptions
                 ^ languageOptions.GetEditorTheme()
                 ^ m_overridesTheme
                 ;
        }

        return generalOptions
             ^ m_overridesTheme
             ;
    }

    /// <summary>
    /// The overrides are cleared first, so the Applied event and any merge afterwards no longer
    /// include the temporary toggles.
    /// </summary>
    public virtual void ApplyChanges()
    {
        ClearEditorOverrides();
        // The groups apply their changes with forwarding turned off, and then exactly one Applied
        // event is raised for them all.
        ApplyGroupChanges();
        OnOptionsChanged(OptionsChangedArgs.Applied);
    }
    /// <summary>
    /// Forwarding stays off while the groups reset, and no aggregate event is raised afterwards. If
    /// a group throws, the flag stays false.
    /// </summary>
    public virtual void ResetChanges()
    {
        m_bubbleGroupChanged = false;
        m_items.ForEach(o => o!.ResetChanges());
        m_bubbleGroupChanged = true;
    }
    /// <summary>
    /// Works like ResetChanges, but calls SkipChanges on each group.
    /// </summary>
    public virtual void SkipChanges()
    {
        m_bubbleGroupChanged = false;
        m_items.ForEach(o => o!.SkipChanges());
        m_bubbleGroupChanged = true;
    }

    /// <summary>
    /// Try to find a registered language options page that matches
    /// the <paramref name="spec"/> specified.
    /// </summary>
    /// <param name="spec"></param>
    /// <param name="options"></param>
    /// <returns></returns>
    protected virtual bool TryFindOptions(LanguageSpec spec, out TLanguage? options)
        => OptionsAspect<TGroup, TGeneral, TLanguage, TKeys>.TryFind(m_items, spec, out options);

    /// <summary>
    /// Applies all of the options-groups' changes.
    /// </summary>
    protected virtual void ApplyGroupChanges()
    {
        // If a group's ApplyChanges throws, the flag is never set back to true, and later group
        // events are dropped.
        m_bubbleGroupChanged = false;
        m_items.ForEach(o => o!.ApplyChanges());
        m_bubbleGroupChanged = true;
    }

    /// <summary>
    /// Called for each newly registered language. If a group already matches item.Id, it is reused.
    /// </summary>
    protected virtual void OnLanguageEntryRegistered(LanguageRegistryEntry item)
        => Adopt(item.Id);
    protected virtual void OnOptionsChanged(OptionsChangedArgs args)
        => Changed?.Invoke(this, args);
    protected virtual void OnOptionsGroupChanged(IOptionsGroupAspect options, OptionsChangedArgs args)
    {
        if (m_bubbleGroupChanged)
        {
            OnOptionsChanged(args);
        }
    }

    /// <summary>
    /// Binds the group to the general options before its events are hooked up.
    /// </summary>
    protected virtual void BeginLanguageOptionsEvents(TLanguage options)
    {
        options.Bind(GeneralOptionsAspect);
        BeginOptionsGroupEvents(options);
    }
    /// <summary>
    /// The groups share this aspect's message stack, and EndOptionsGroupEvents sets it to null
    /// again.
    /// </summary>
    protected virtual void BeginOptionsGroupEvents(IOptionsGroupAspect options)
    {
        options.Messages = Messages;
        options.Changed += OnOptionsGroupChanged;
    }

    protected virtual void EndOptionsGroupEvents(IOptionsGroupAspect options)
    {
        options.Changed -= OnOptionsGroupChanged;
        options.Messages = null;
    }
    protected virtual void EndLanguageOptionsEvents(TLanguage options)
    {
        EndOptionsGroupEvents(options);
    }

    /// <summary>
    /// Clears the changes being tracked by the contained
    /// editor options in this options aspect.
    /// </summary>
    protected virtual void ClearEditorOverrides()
    {
        m_overridesOptions = EditorOptions.Empty;
        m_overridesTheme = EditorTheme.Empty;

        OnPropertyChanged(nameof(ShowWhiteSpaces));
        OnPropertyChanged(nameof(ShowLineNumbers));
        OnPropertyChanged(nameof(ShowMiniMap));

        OnPropertyChanged(nameof(ShowWordBasedCompletion));
        OnPropertyChanged(nameof(ShowNestedCompletion));
        OnPropertyChanged(nameof(ShowSnippetsCompletion));
    }

    /// <summary>
    /// Sorting can move the selected group to another index, so the stored selection is marked as
    /// stale.
    /// </summary>
    protected virtual void OnItemsCollectionReorderd(object? sender, EventArgs e)
        => OnSelectedIndexExpired();

    /// <summary>
    /// Ensures the preferences are written to.
    /// </summary>
    /// <param name="prefs">
    /// An aspect preferences transaction object to write the preferences to.
    /// </param>
    public virtual void StorePrefs(IAspectPrefs prefs)
    {
    }
    /// <summary>
    /// Ensures the preferences are loaded from.
    /// </summary>
    /// <param name="prefs">
    /// An aspect preferences transaction object to read the preferences from.
    /// </param>
    public virtual void LoadPrefs(IAspectPrefs prefs)
    {
    }

    /// <summary>
    /// Resets the <see cref="m_items"/> collection with the
    /// specified language overrides.
    /// </summary>
    /// <param name="overrides">The language-specific overrides to use.</param>
    protected void ReplaceLanguageOptionsOverrides(IEnumerable<TLanguage> overrides)
    {
        // Builds a new full list: general, keys, the given language groups, and then any
        // registered language that is still missing.
        List<TGroup> groups = [
            GeneralOptionsAspect,
            KeyOptionsAspect
        ];

        foreach(var options in overrides)
        {
            // Groups that match the same language are all kept; AppendRegisteredLanguageOptions
            // only leaves out specs that are already covered.
            BeginLanguageOptionsEvents(options);
            groups.Add(options);
        }

        AppendRegisteredLanguageOptions(groups);
        ReplaceLanguageOptionsGroups(groups);
    }
    /// <summary>
    /// The registry handler is detached while the list is swapped and attached again afterwards, so
    /// a language registered during the swap does not adopt into the list that is being replaced.
    /// </summary>
    protected void ReplaceLanguageOptionsGroups(IList<TGroup> groups)
    {
        RhinoCode.Languages.RegisteredEntry -= OnLanguageEntryRegistered;

        // make sure to dispose of all previous language options...
        foreach (var item in m_items.OfType<TLanguage>())
        {
            // Only language groups are unhooked and disposed; the general and key groups keep
            // their hookups because they are expected in the new list.
            EndLanguageOptionsEvents(item);
            item.Dispose();
        }

        // ReplaceAny raises Remove and Add events and sorts, which fires CollectionReordered and
        // resets the selection.
        m_items.ReplaceAny(groups);

        OnOptionsChanged(OptionsChangedArgs.Changed);

        RhinoCode.Languages.RegisteredEntry += OnLanguageEntryRegistered;
    }

    /// <summary>
    /// Only languages whose editor kind is TextEditor get a group. Existing groups are matched by
    /// spec, so calling this twice adds nothing new.
    /// </summary>
    protected void AppendRegisteredLanguageOptions(IList<TGroup> groups)
    {
        foreach (var item in RhinoCode.Languages
            .QueryRegistered()
            .Where(e => e.Capabilities.EditorKind is EditorKind.Code))
        {
            // an options item already exists...
            if (TryFind(groups, item.Id, out _))
                continue;

            var options = CreateLanguageOptions(item.Id);

            BeginLanguageOptionsEvents(options);

            groups.Add(options);
        }
    }

    /// <summary>
    /// Returns a group that already exists without raising Changed; only a newly created group
    /// raises it.
    /// </summary>
    protected TLanguage? TryAdopt(IList<TGroup> groups, LanguageSpec spec)
    {
        if (OptionsAspect<TGroup, TGeneral, TLanguage, TKeys>.TryFind(groups, spec, out TLanguage? current))
            return current;

        var options = CreateLanguageOptions(spec);

        BeginLanguageOptionsEvents(options);

        // When groups is this aspect's sorted list, this add re-sorts the list and resets the
        // selection.
        groups.Add(options);
        OnOptionsChanged(OptionsChangedArgs.Changed);
        return options;
    }
    protected bool TryDrop(IList<TGroup> groups, LanguageSpec spec)
    {
        if (OptionsAspect<TGroup, TGeneral, TLanguage, TKeys>.TryFind(groups, spec, out TLanguage? current))
        {
            // The group is unhooked before it is removed, so the removal raises no forwarded group
            // event.
            EndLanguageOptionsEvents(current);

            groups.Remove(current);
            OnOptionsChanged(OptionsChangedArgs.Changed);

            // The group is disposed only after listeners have been told it was removed.
            current.Dispose();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the first language group whose spec matches, in list order; options is default when
    /// none matches.
    /// </summary>
    protected static bool TryFind(IList<TGroup> groups, LanguageSpec spec, out TLanguage? options)
    {
        options = default;

        foreach (var item in groups.OfType<TLanguage>())
        {
            if (item.LanguageSpec.Matches(spec))
            {
                options = item;
                return true;
            }
        }

        return false;
    }

    protected abstract TLanguage CreateLanguageOptions(LanguageIdentity id);
    protected abstract TLanguage CreateLanguageOptions(LanguageSpec spec);

    /// <summary>
    /// Releases the associated memory resources.
    /// </summary>
    /// <param name="disposing">
    /// <c>true</c> if the method has been called directly or
    /// indirectly by a user's code; otherwise, <c>false</c>.
    /// </param>
    protected override void Dispose(bool disposing)
    {
        // Unsubscribing from the global registry first stops new groups being adopted while the
        // list is taken down.
        if (disposing)
        {
            RhinoCode.Languages.RegisteredEntry -= OnLanguageEntryRegistered;

            m_items.CollectionReordered -= OnItemsCollectionReorderd;

            // Every group is disposed here, the general and key groups included.
            foreach (var item in m_items)
            {
                if (item is TLanguage languageOptions)
                {
                    EndLanguageOptionsEvents(languageOptions);
                }
                else
                {
                    EndOptionsGroupEvents(item);
                }

                item.Dispose();
            }
            m_items.Clear();
        }

        base.Dispose(disposing);
    }
}
