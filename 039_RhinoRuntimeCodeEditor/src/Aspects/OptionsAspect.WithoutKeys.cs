/*
 * Keeps one general options group and any number of per-language groups in a list ordered by a
 * comparer, and exposes them as a choice list. The nested SortedGroups list holds the groups,
 * sorts them again after each addition, and reports Count, Item[], collection and reorder changes;
 * the outer aspect listens for reorders and expires the selected index. Language groups arrive
 * from the registry at construction, from later registry announcements, or through Adopt, and each
 * is wired to the general group, the shared message stack and the Changed relay. Editor options
 * and themes are built by layering general, language and UI override values with the ^ operator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Represents a collection of options groups arranged such that the general options are
  /// at the top (first-class) and the language options are sorted below (second-class).
  /// </summary>
  public abstract class OptionsAspect<TGroup, TGeneralOptions, TLanguageOptions>
      : ChoiceListAspect<OptionsAspect<TGroup, TGeneralOptions, TLanguageOptions>.SortedGroups, TGroup, TGroup>,
      IOptionsAspect
    where TGroup : IOptionsGroupAspect
    where TGeneralOptions : TGroup, IGeneralOptionsAspect
    where TLanguageOptions : TGroup, ILanguageOptionsAspect
  {
    /// <summary>
    /// The list sorts itself again after every addition, so the comparer decides where an item
    /// lands, not the caller. Each mutation raises the "Count" and "Item[]" property changes that
    /// data binding watches for collections and indexers, then a CollectionChanged event.
    /// </summary>
    public class SortedGroups : Binder, IListAspectList<TGroup>
    {
      /// <summary>
      /// The comparer may be null; TrySortGroups then does nothing, so groups stay in the order
      /// they were added.
      /// </summary>
      protected readonly IComparer<TGroup> m_comparer;
      protected readonly List<TGroup> m_groups = new List<TGroup>();
      public SortedGroups(IComparer<TGroup> comparer)
      {
        m_comparer = comparer;
      }

      public int Count => m_groups.Count;
      public bool IsReadOnly { get; } = true;
      public TGroup this[int index]
      {
        get => m_groups[index];
        // The setter writes the slot directly, without sorting and without raising any property or
        // collection event.
        set => m_groups[index] = value;
      }

      public int IndexOf(TGroup item) => m_groups.IndexOf(item);
      public bool Contains(TGroup item) => m_groups.Contains(item);
      /// <summary>
      /// TryGetItemAt and RemoveAt use this bounds check, so an index that is negative or at least
      /// Count yields false or no action instead of an exception.
      /// </summary>
      public bool ContainsIndex(int index) => index >= 0 && index < m_groups.Count;
      public bool TryGetItemAt(int index, out TGroup item)
      {
        item = default(TGroup);
        if (ContainsIndex(index))
        {
          item = this[index];
          return true;
        }
        return false;
      }

      public void ForEach(Action<TGroup> action)
      {
        foreach (var item in m_groups)
          action(item);
      }

      #region IList Members

      /// <summary>
      /// Sorting runs before the notifications. The Add event carries the item but no index,
      /// because the sort may have moved it anywhere.
      /// </summary>
      public void Add(TGroup item)
      {
        m_groups.Add(item);
        TrySortGroups();
        OnCollectionCountChanged();
        OnCollectionItemsChanged();
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
      }

      /// <summary>
      /// The index argument is not used. The item is appended through Add and then placed by the
      /// comparer.
      /// </summary>
      public void Insert(int index, TGroup item)
      {
        Add(item);
      }

      /// <summary>
      /// The input is read once into an array, so the same items are both stored and reported. An
      /// empty input still raises the Count, Item[] and Add notifications.
      /// </summary>
      public void AddMany(IEnumerable<TGroup> items)
      {
        var nitems = items.ToArray();
        m_groups.AddRange(nitems);
        TrySortGroups();
        OnCollectionCountChanged();
        OnCollectionItemsChanged();
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, nitems));
      }

      /// <summary>
      /// The new item takes the old item's index and no sort follows. The count does not change, so
      /// only Item[] is raised. If oldItem is absent, nothing happens.
      /// </summary>
      public void Replace(TGroup oldItem, TGroup newItem)
      {
        int ndx = m_groups.IndexOf(oldItem);
        if (ndx >= 0)
        {
          m_groups.RemoveAt(ndx);
          m_groups.Insert(ndx, newItem);
          OnCollectionItemsChanged();
          OnCollectionChanged(new NotifyCollectionChangedEventArgs(
            NotifyCollectionChangedAction.Replace, oldItem, newItem, ndx
          ));
        }
      }

      /// <summary>
      /// The newIndex argument is not used, so this behaves exactly like Replace.
      /// </summary>
      public void ReplaceMove(TGroup oldItem, TGroup newItem, int newIndex)
      {
        Replace(oldItem, newItem);
      }

      /// <summary>
      /// Listeners see two rounds of events. The first is a Remove carrying every old item while
      /// the list is empty, and the second is an Add of the new item after it has been sorted in.
      /// </summary>
      public void ReplaceAny(TGroup newItem)
      {
        var oldItems = m_groups.ToArray();
        m_groups.Clear();
        OnCollectionCountChanged();
        OnCollectionItemsChanged();
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItems));
        m_groups.Add(newItem);
        TrySortGroups();
        OnCollectionCountChanged();
        OnCollectionItemsChanged();
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new TGroup[] { newItem }));
      }

      /// <summary>
      /// Both sequences are copied to arrays before Clear, so an items sequence computed lazily
      /// from this list still yields the old contents.
      /// </summary>
      public void ReplaceAny(IEnumerable<TGroup> items)
      {
        var oldItems = m_groups.ToArray();
        var newItems = items.ToArray();
        m_groups.Clear();
        OnCollectionCountChanged();
        OnCollectionItemsChanged();
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItems));
        m_groups.AddRange(newItems);
        TrySortGroups();
        OnCollectionCountChanged();
        OnCollectionItemsChanged();
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItems));
      }

      /// <summary>
      /// The body is empty, so positions come only from the comparer.
      /// </summary>
      public void Move(int oldIndex, int newIndex)
      { }

      /// <summary>
      /// No sort follows the removal, because removing an item leaves a sorted list sorted. When
      /// the item is absent, no event is raised and the result is false.
      /// </summary>
      public bool Remove(TGroup item)
      {
        if (m_groups.Remove(item))
        {
          OnCollectionCountChanged();
          OnCollectionItemsChanged();
          OnCollectionChanged(new NotifyCollectionChangedEventArgs(
            NotifyCollectionChangedAction.Remove, new TGroup[] { item }
          ));
          return true;
        }
        return false;
      }

      public void RemoveAt(int index)
      {
        if (ContainsIndex(index))
        {
          var item = m_groups[index];
          m_groups.RemoveAt(index);
          OnCollectionCountChanged();
          OnCollectionItemsChanged();
          OnCollectionChanged(new NotifyCollectionChangedEventArgs(
            NotifyCollectionChangedAction.Remove, new TGroup[] { item }
          ));
        }
      }

      /// <summary>
      /// The input is copied to an array first, so it may be derived from this list. Each entry
      /// removes its first match; entries that are absent are skipped. A single Remove event is
      /// raised, and only if at least one item was removed.
      /// </summary>
      public void RemoveMany(IEnumerable<TGroup> items)
      {
        var removeditems = new List<TGroup>();
        foreach (var item in items.ToArray())
        {
          int ndx = m_groups.IndexOf(item);
          if (ndx >= 0)
          {
            m_groups.RemoveAt(ndx);
            removeditems.Add(item);
          }
        }
        if (removeditems.Any())
        {
          OnCollectionCountChanged();
          OnCollectionItemsChanged();
          OnCollectionChanged(new NotifyCollectionChangedEventArgs(
            NotifyCollectionChangedAction.Remove, removeditems
          ));
        }
      }

      /// <summary>
      /// Notifications are raised even when the list was already empty; in that case the Remove
      /// event carries an empty array.
      /// </summary>
      public void RemoveAny()
      {
        var removeditems = m_groups.ToArray();
        m_groups.Clear();
        OnCollectionCountChanged();
        OnCollectionItemsChanged();
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(
          NotifyCollectionChangedAction.Remove, removeditems
        ));
      }

      /// <summary>
      /// The Reset overloads raise a Reset action with no item lists, so listeners must re-read the
      /// whole list.
      /// </summary>
      public void Reset()
      {
        m_groups.Clear();
        OnCollectionCountChanged();
        OnCollectionItemsChanged();
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
      }

      public void Reset(TGroup newItem)
      {
        m_groups.Clear();
        m_groups.Add(newItem);
        TrySortGroups();
        OnCollectionCountChanged();
        OnCollectionItemsChanged();
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
      }

      public void Reset(IEnumerable<TGroup> items)
      {
        m_groups.Clear();
        m_groups.AddRange(items);
        TrySortGroups();
        OnCollectionCountChanged();
        OnCollectionItemsChanged();
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
      }

      /// <summary>
      /// Clear goes through RemoveAny, so clearing is reported as a Remove of the old items rather
      /// than as a Reset.
      /// </summary>
      public void Clear()
      {
        RemoveAny();
      }

      public void CopyTo(TGroup[] array, int arrayIndex)
      {
        m_groups.CopyTo(array, arrayIndex);
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
        return GetEnumerator();
      }

      public IEnumerator<TGroup> GetEnumerator()
      {
        return m_groups.GetEnumerator();
      }
      #endregion

      #region Events

      public event NotifyCollectionChangedEventHandler CollectionChanged;
      public event EventHandler CollectionReordered;

      protected void OnCollectionCountChanged()
      {
        OnPropertyChanged("Count");
      }

      protected void OnCollectionItemsChanged()
      {
        OnPropertyChanged("Item[]");
      }

      protected void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
      {
        CollectionChanged?.Invoke(this, args);
      }

      /// <summary>
      /// CollectionReordered fires after every sort, even when the order did not change. The outer
      /// aspect uses it to expire its selected index.
      /// </summary>
      protected void TrySortGroups()
      {
        if (m_comparer != null)
        {
          m_groups.Sort(m_comparer);
          CollectionReordered?.Invoke(this, EventArgs.Empty);
        }
      }
      #endregion
    }

    /// <summary>
    /// General groups sort first. Two language groups are ordered by the inherited LanguageSpec
    /// comparison, and any other pairing puts x after y. For example, with a general group G and a
    /// language group P, Compare(G, P) returns -1 and Compare(P, G) returns 1, so G ends up at
    /// index 0.
    /// </summary>
    public class GroupComparer : LanguageSpecComparer, IComparer<TGroup>
    {
      public virtual int Compare(TGroup x, TGroup y)
      {
        if (x is TGeneralOptions)
          return -1;
        if (y is TGeneralOptions)
          return 1;
        if (x is TLanguageOptions lox && y is TLanguageOptions loy)
          return Compare(lox.LanguageSpec, loy.LanguageSpec);
        return 1;
      }
    }

    #region Aspects

    protected string m_title = string.Empty;
    public string Title
    {
      get => m_title;
      protected set
      {
        // A null title is stored as an empty string, and the property change is raised only when
        // the text actually differs.
        var nvalue = value ?? string.Empty;
        if (m_title != nvalue)
        {
          m_title = nvalue;
          OnPropertyChanged("Title");
        }
      }
    }

    public MessageStack Messages { get; protected set; } = new MessageStack();

    /// <summary>
    /// While this is false, Changed events from individual groups are not relayed. The batch apply,
    /// reset and skip methods clear it so that one batch does not fire an event for each group.
    /// </summary>
    protected bool m_bubbleGroupChanged = true;

    /// <summary>
    /// These overrides are the last layer in GetEditorOptions and GetEditorTheme, and ApplyChanges
    /// resets them to Empty.
    /// </summary>
    protected EditorTheme m_overridesTheme = EditorTheme.Empty; // the overrides are for easy ui editing
    protected EditorOptions m_overridesOptions = EditorOptions.Empty;

    /// <summary>
    /// Each Show property reads one field of m_overridesOptions. Its setter merges an EditorOptions
    /// that sets only that field using ^, raises the property change and then raises a Changed
    /// event, but only when the value differs.
    /// </summary>
    public bool? ShowWhiteSpaces
    {
      get => m_overridesOptions.WhiteSpaces;
      set
      {
        if (m_overridesOptions.WhiteSpaces != value)
        {
          m_overridesOptions ^= new EditorOptions { WhiteSpaces = value };
          OnPropertyChanged(nameof(ShowWhiteSpaces));
          OnOptionsChanged(OptionsChangedArgs.Changed);
        }
      }
    }
    public bool? ShowLineNumbers
    {
      get => m_overridesOptions.LineNumbers;
      set
      {
        if (m_overridesOptions.LineNumbers != value)
        {
          m_overridesOptions ^= new EditorOptions { LineNumbers = value };
          OnPropertyChanged(nameof(ShowLineNumbers));
          OnOptionsChanged(OptionsChangedArgs.Changed);
        }
      }
    }
    public bool? ShowMiniMap
    {
      get => m_overridesOptions.MiniMap;
      set
      {
        if (m_overridesOptions.MiniMap != value)
        {
          m_overridesOptions ^= new EditorOptions { MiniMap = value };
          OnPropertyChanged(nameof(ShowMiniMap));
          OnOptionsChanged(OptionsChangedArgs.Changed);
        }
      }
    }
    /// <summary>
    /// The completion flags are nested: a CompleteOptions built from the current one is combined
    /// with a single-flag CompleteOptions, and the result is wrapped in an EditorOptions before
    /// being merged into the overrides.
    /// </summary>
    public bool? ShowWordBasedCompletion
    {
      get => m_overridesOptions.CompleteOptions.WordBased;
      set
      {
        if (m_overridesOptions.CompleteOptions.WordBased != value)
        {
          m_overridesOptions ^= new EditorOptions
          {
            CompleteOptions = new CompleteOptions(m_overridesOptions.CompleteOptions) ^ new CompleteOptions { WordBased = value }
          };
          OnPropertyChanged(nameof(ShowWordBasedCompletion));
          OnOptionsChanged(OptionsChangedArgs.Changed);
        }
      }
    }
    public bool? ShowNestedCompletion
    {
      get => m_overridesOptions.CompleteOptions.Nested;
      set
      {
        if (m_overridesOptions.CompleteOptions.Nested != value)
        {
          m_overridesOptions ^= new EditorOptions
          {
            CompleteOptions = new CompleteOptions(m_overridesOptions.CompleteOptions) ^ new CompleteOptions { Nested = value }
          };
          OnPropertyChanged(nameof(ShowNestedCompletion));
          OnOptionsChanged(OptionsChangedArgs.Changed);
        }
      }
    }
    public bool? ShowSnippetsCompletion
    {
      get => m_overridesOptions.CompleteOptions.Snippets;
      set
      {
        if (m_overridesOptions.CompleteOptions.Snippets != value)
        {
          m_overridesOptions ^= new EditorOptions
          {
            CompleteOptions = new CompleteOptions(m_overridesOptions.CompleteOptions) ^ new CompleteOptions { Snippets = value }
          };
          OnPropertyChanged(nameof(ShowSnippetsCompletion));
          OnOptionsChanged(OptionsChangedArgs.Changed);
        }
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// The general group is subscribed before it is stored and added, so it sits first in the list.
    /// The reorder handler is attached before the registered languages are added, so their sorting
    /// expires the selection. The registry subscription comes last, so languages registered after
    /// the initial query are still adopted.
    /// </summary>
    protected OptionsAspect(TGeneralOptions generalOptions, IComparer<TGroup> comparer)
      : base(new SortedGroups(comparer))
    {
      BeginOptionsGroupEvents(generalOptions);
      GeneralOptionsAspect = generalOptions;
      m_items.Add(generalOptions);
      m_items.CollectionReordered += OnItemsCollectionReorderd;
      AddRegisteredLanguageOptions(m_items);
      RhinoCode.Languages.RegisteredEntry += OnLanguageEntryRegistered;
    }

    #region Interface Members

    /// <summary>
    /// These explicit implementations expose the TGroup-typed members through the
    /// IOptionsGroupAspect interfaces by casting.
    /// </summary>
    IEnumerable<IOptionsGroupAspect> IListAspect<IOptionsGroupAspect>.CastEnumerable() => (IEnumerable<IOptionsGroupAspect>)CastEnumerable();
    IOptionsGroupAspect IListAspect<IOptionsGroupAspect>.GetItemAt(int index) => GetItemAt(index);
    IEnumerable<IOptionsGroupAspect> IListAspect<IOptionsGroupAspect>.GetItems() => (IEnumerable<IOptionsGroupAspect>)m_items;
    IOptionsGroupAspect IChoiceListAspect<IOptionsGroupAspect>.Current => Current;
    bool IChoiceListAspect<IOptionsGroupAspect>.TryGetCurrent(out IOptionsGroupAspect item)
    {
      item = null;
      if (TryGetCurrent(out var current))
      {
        item = current;
        return true;
      }
      return false;
    }

    ILanguageOptionsAspect IOptionsAspect.Adopt(LanguageSpec spec) => Adopt(spec);
    /// <summary>
    /// Adopt returns the existing group for the spec if there is one; otherwise it creates, wires
    /// and adds a new group.
    /// </summary>
    public TLanguageOptions Adopt(LanguageSpec spec) => TryAdopt(m_items, spec);
    bool IOptionsAspect.TryDrop(LanguageSpec spec, out ILanguageOptionsAspect options)
    {
      options = null;
      if (TryDrop(m_items, spec, out var soptions))
      {
        options = soptions;
        return true;
      }
      return false;
    }
    public bool TryDrop(LanguageSpec spec, out TLanguageOptions options)
      => TryDrop(m_items, spec, out options);
    bool IOptionsAspect.TryFind(LanguageSpec spec, out ILanguageOptionsAspect options)
    {
      options = null;
      if (TryFind(m_items, spec, out var soptions))
      {
        options = soptions;
        return true;
      }
      return false;
    }
    public bool TryFind(LanguageSpec spec, out TLanguageOptions options)
      => TryFind(m_items, spec, out options);

    /// <summary>
    /// This is a presence check only; the found group is discarded.
    /// </summary>
    public bool Adopts(LanguageSpec spec) => TryFind(m_items, spec, out var _);
    /// <summary>
    /// With a matching language group the result is general ^ language ^ overrides. For a spec with
    /// no group, the language layer is skipped and the result is general ^ overrides.
    /// </summary>
    public EditorOptions GetEditorOptions(LanguageSpec spec)
    {
      var goptions = GeneralOptionsAspect.GetEditorOptions();
      if (TryFind(m_items, spec, out var loptions))
        return goptions ^ loptions.GetEditorOptions() ^ m_overridesOptions;
      return goptions ^ m_overridesOptions;
    }
    public EditorTheme GetEditorTheme(LanguageSpec spec)
    {
      var gtheme = GeneralOptionsAspect.GetEditorTheme();
      if (TryFind(m_items, spec, out var loptions))
        return gtheme ^ loptions.GetEditorTheme() ^ m_overridesTheme;
      return gtheme ^ m_overridesTheme;
    }

    #endregion

    /// <summary>
    /// The overrides are cleared first, then every group applies its changes with relaying
    /// suppressed, and finally a single Applied event is raised.
    /// </summary>
    public virtual void ApplyChanges()
    {
      ClearEditorOverrides();
      ApplyGroupChanges();
      OnOptionsChanged(OptionsChangedArgs.Applied);
    }

    /// <summary>
    /// Group events are suppressed while the groups reset, and no aggregate event is raised
    /// afterwards.
    /// </summary>
    public virtual void ResetChanges()
    {
      m_bubbleGroupChanged = false;
      m_items.ForEach(o => o.ResetChanges());
      m_bubbleGroupChanged = true;
    }

    public virtual void SkipChanges()
    {
      m_bubbleGroupChanged = false;
      m_items.ForEach(o => o.SkipChanges());
      m_bubbleGroupChanged = true;
    }

    protected virtual void ApplyGroupChanges()
    {
      m_bubbleGroupChanged = false;
      m_items.ForEach(o => o.ApplyChanges());
      m_bubbleGroupChanged = true;
    }

    /// <summary>
    /// Registry announcements go through Adopt, whose TryFind check means an already present spec
    /// does not get a second group.
    /// </summary>
    protected virtual void OnLanguageEntryRegistered(LanguageRegistryEntry item)
    {
      Adopt(item.Id);
    }

    #region Events

    public event AspectEventHandler<IOptionsAspect, OptionsChangedArgs> Changed;

    protected virtual void OnOptionsChanged(OptionsChangedArgs args)
    {
      Changed?.Invoke(this, args);
    }

    /// <summary>
    /// A group's args are forwarded unchanged as the aspect's own Changed event, unless batching
    /// has turned relaying off.
    /// </summary>
    protected virtual void OnOptionsGroupChanged(IOptionsGroupAspect options, OptionsChangedArgs args)
    {
      if (m_bubbleGroupChanged)
        OnOptionsChanged(args);
    }

    /// <summary>
    /// The language group is bound to the general group and shares this aspect's MessageStack
    /// before it is subscribed to Changed.
    /// </summary>
    protected virtual void BeginLanguageOptionsEvents(TLanguageOptions options)
    {
      options.Bind(GeneralOptionsAspect);
      options.Messages = Messages;
      BeginOptionsGroupEvents(options);
    }

    protected virtual void BeginOptionsGroupEvents(IOptionsGroupAspect options)
    {
      options.Changed += OnOptionsGroupChanged;
    }

    protected virtual void EndOptionsGroupEvents(IOptionsGroupAspect options)
    {
      options.Changed -= OnOptionsGroupChanged;
    }

    /// <summary>
    /// Unsubscribing and clearing Messages here pair with the steps in BeginLanguageOptionsEvents.
    /// </summary>
    protected virtual void EndLanguageOptionsEvents(TLanguageOptions options)
    {
      EndOptionsGroupEvents(options);
      options.Messages = null;
    }

    /// <summary>
    /// Both override layers return to Empty, and a property change is raised for every Show
    /// property so the UI re-reads them.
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
    /// A sort can move items to new indices, so any stored selected index is expired.
    /// </summary>
    protected virtual void OnItemsCollectionReorderd(object sender, EventArgs e)
    {
      OnSelectedIndexExpired();
    }
    #endregion

    public virtual void StorePrefs(IAspectPrefs prefs) { }
    public virtual void LoadPrefs(IAspectPrefs prefs) { }

    #region Collection Management

    /// <summary>
    /// <para>Removes all language options from the collection and reinitializes it using the groups parameter.</para>
    /// <para>Note: Registered languages will NOT be added to the collection.</para>
    /// </summary>
    protected void ReplaceLanguageOptionsGroups(IList<TGroup> groups)
    {
      // The registry handler is detached during the replacement so that an announcement cannot
      // adopt a group into a half-replaced list; it is attached again at the end.
      RhinoCode.Languages.RegisteredEntry -= OnLanguageEntryRegistered;

      // Only language groups are detached and disposed here. The given groups replace the entire
      // list as they are, and no Begin events call is made for them.
      foreach (var options in m_items.OfType<TLanguageOptions>())
      {
        EndLanguageOptionsEvents(options);
        options.Dispose();
      }

      m_items.ReplaceAny(groups);
      OnOptionsChanged(OptionsChangedArgs.Changed);

      RhinoCode.Languages.RegisteredEntry += OnLanguageEntryRegistered;
    }

    /// <summary>
    /// Adds language options to the collection if not already present for any registered languages
    /// that support the code editor capability.
    /// </summary>
    protected void AddRegisteredLanguageOptions(IList<TGroup> groups)
    {
      // Add all current editable registered languages that are not contained in the collection
      foreach (var reg in RhinoCode.Languages.QueryRegistered().Where(e => e.Capabilities.EditorKind == EditorKind.Code))
      {
        // The lookup runs against the passed list, so specs that already have a group are not
        // duplicated. Unlike TryAdopt, no Changed event is raised here.
        if (!TryFind(groups, reg.Id, out var options))
        {
          options = CreateLanguageOptions(reg.Id);
          BeginLanguageOptionsEvents(options);
          groups.Add(options);
        }
      }
    }

    /// <summary brief="Adds the language options to the collection if not already present.">
    /// Adds the given specification language options to the collection if not already present. 
    /// When found the options instance is ignored, otherwise it becomes part of the collection
    /// and is then properly managed.
    /// </summary>
    protected TLanguageOptions TryAdopt(IList<TGroup> groups, LanguageSpec spec)
    {
      // An existing group is returned untouched. A new group is built by the subclass factory,
      // wired, and added to the list, which sorts it into place, and then Changed is raised.
      if (TryFind(groups, spec, out var options))
        return options;
      options = CreateLanguageOptions(spec);
      BeginLanguageOptionsEvents(options);
      groups.Add(options);
      OnOptionsChanged(OptionsChangedArgs.Changed);
      return options;
    }

    /// <summary brief="Attempts to remove and release the language options from the collection.">
    /// Attempts to remove the given specification language options from the collection. The options
    /// are detached from the collection events when found.
    /// </summary>
    /// <returns>TRUE when the specification language was in the collection and removed; otherwise FALSE.</returns>
    protected bool TryDrop(IList<TGroup> groups, LanguageSpec spec, out TLanguageOptions options)
    {
      // Events are detached before the group leaves the list. The group is handed back through the
      // out parameter and is not disposed here.
      options = default(TLanguageOptions);
      if (TryFind(groups, spec, out var foptions))
      {
        EndLanguageOptionsEvents(foptions);
        groups.Remove(foptions);
        OnOptionsChanged(OptionsChangedArgs.Changed);
        options = foptions;
        return true;
      }
      return false;
    }
    #endregion

    /// <summary>
    /// This is a linear scan over TLanguageOptions items only, and it returns the first one whose
    /// LanguageSpec.Matches the spec.
    /// </summary>
    protected static bool TryFind(IList<TGroup> groups, LanguageSpec spec, out TLanguageOptions options)
    {
      options = default(TLanguageOptions);
      foreach (var option in groups.OfType<TLanguageOptions>())
      {
        if (option.LanguageSpec.Matches(spec))
        {
          options = option;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The registry and reorder handlers are detached first, so no callbacks arrive during
    /// teardown. Each item is unwired according to its kind and then disposed, and the final Clear
    /// raises Remove events for the disposed items.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        RhinoCode.Languages.RegisteredEntry -= OnLanguageEntryRegistered;
        m_items.CollectionReordered -= OnItemsCollectionReorderd;
        foreach (var item in m_items)
        {
          if (item is TLanguageOptions options)
            EndLanguageOptionsEvents(options);
          else
            EndOptionsGroupEvents(item);
          item.Dispose();
        }
        m_items.Clear();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// This is assigned in the constructor. GetEditorOptions, GetEditorTheme and the Bind call for
    /// language groups all read it.
    /// </summary>
    public TGeneralOptions GeneralOptionsAspect { get; protected set; }
    IGeneralOptionsAspect IOptionsAspect.GeneralOptionsAspect => GeneralOptionsAspect;

    /// <summary>
    /// Subclasses only construct the group; TryAdopt and AddRegisteredLanguageOptions wire its
    /// events and add it to the list.
    /// </summary>
    protected abstract TLanguageOptions CreateLanguageOptions(LanguageSpec spec);

    #endregion
  }
}
