/*
 * Mirrors a storage library as a tree of selectable, expandable items. Items built from library
 * paths act as folders and can be expanded, while items built from codes are leaves. The top-level
 * items are exposed as a list aspect, and the true root is kept aside in m_root. When a library is
 * adopted, it is expanded into a fresh root. For each path item, a fast library may first load the
 * path, then the library's shelf is traversed, and children are created through the abstract
 * CreateItem factories and then filtered and sorted. Previously expanded folders are re-expanded
 * before the new root's children replace the visible list. Changes to the search term or language
 * filter start a cancellable refresh. Library change events and item selection changes each go
 * through a debouncer whose callback is routed through the subclass's InvokeEvent.
 */
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;

using Binder = Rhino.Runtime.Code.Editor.Binder;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// TItem is the nested LibraryItem subclass and also implements TItemOut, so items can be handed
  /// out through ILibraryAspect&lt;TItemOut&gt; with no conversion. Subclasses supply InvokeEvent
  /// and both CreateItem factories.
  /// </summary>
  public abstract class LibraryAspect<TLibrary, TItem, TItemOut> : Aspect, ILibraryAspect<TItemOut>
    where TLibrary : ILibrary
    where TItem : LibraryAspect<TLibrary, TItem, TItemOut>.LibraryItem, TItemOut
    where TItemOut : ILibraryItem
  {
    /// <summary>
    /// A node is a folder when built from an ILibraryPath and a leaf when built from an ICode. The
    /// model-only constructor sets neither, so such an item reports neither a path nor a code.
    /// </summary>
    public abstract class LibraryItem : Binder, ILibraryItem
    {
      /// <summary>
      /// Back-reference used to report selection changes to the owning aspect and to serve
      /// GetModel.
      /// </summary>
      protected readonly LibraryAspect<TLibrary, TItem, TItemOut> m_model;

      protected TItem m_parent;
      /// <summary>
      /// The path and code fields are set by different constructors. They decide what TryGetPath
      /// and TryGetCode report, and so which searches and expand operations can match this item.
      /// </summary>
      protected ILibraryPath m_path;
      protected ICode m_code;
      protected bool m_isSelected;
      protected bool m_isExpandable;
      protected bool m_expanded;

      ILibraryItem ILibraryItem.Parent => Parent;
      public TItem Parent
      {
        get => m_parent;
        protected set
        {
          m_parent = value;
          OnPropertyChanged(nameof(Parent));
        }
      }

      /// <summary>
      /// Returns the live child list itself, so callers see later additions and the clearing done
      /// by Reduce or Dispose.
      /// </summary>
      IEnumerable<ILibraryItem> ILibraryItem.Children => m_childs;
      public IEnumerable<TItem> Children => m_childs;

      /// <inheritdoc/>
      public LanguageSpec LanguageSpec
      {
        get => m_langSpec;
        protected set
        {
          // Null is normalised to LanguageSpec.Any, and an equal value returns early, so no change
          // notification is raised for it. Title and Uri follow the same pattern with an empty
          // string and EmptyUri.
          var new_value = value ?? LanguageSpec.Any;
          if (m_langSpec?.Equals(new_value) ?? false) return;

          m_langSpec = new_value;
          OnPropertyChanged(nameof(LanguageSpec));
        }
      }
      /// <summary>
      /// Initialised before any constructor runs, so a constructor assigning LanguageSpec.Any finds
      /// an equal value and raises no notification.
      /// </summary>
      protected LanguageSpec m_langSpec = LanguageSpec.Any;

      public string Title
      {
        get => m_title;
        protected set
        {
          var new_value = value ?? string.Empty;
          if (m_title?.Equals(new_value) ?? false) return;

          m_title = new_value;
          OnPropertyChanged(nameof(Title));
        }
      }
      protected string m_title = string.Empty;

      public Uri Uri
      {
        get => m_uri;
        protected set
        {
          var new_value = value ?? StorageExtensions.EmptyUri;
          if (m_uri?.Equals(new_value) ?? false) return;

          m_uri = new_value;
          OnPropertyChanged(nameof(Uri));
        }
      }
      protected Uri m_uri = StorageExtensions.EmptyUri;

      public bool IsSelected
      {
        get => m_isSelected;
        set
        {
          if (m_isSelected != value)
          {
            // The field is written before OnIsSelectedChanged runs, so a model reading selection
            // from that hook already sees the new value.
            m_isSelected = value;

            OnIsSelectedChanged();
            OnPropertyChanged(nameof(IsSelected));
          }
        }
      }

      /// <summary>
      /// Only the path constructor sets this to true. Code items stay false, so ExpandLibraryItem,
      /// ReduceLibraryItem and LibraryItemExpandStates.AddItem all skip them.
      /// </summary>
      public bool IsExpandable
      {
        get => m_isExpandable;
        protected set
        {
          if (m_isExpandable != value)
          {
            m_isExpandable = value;

            OnIsExpandableChanged();
            OnPropertyChanged(nameof(IsExpandable));
          }
        }
      }
      public bool Expanded
      {
        get => m_expanded;
        protected set
        {
          if (m_expanded != value)
          {
            // Expanded changes only through Expand and Reduce, which the aspect calls after it has
            // filled or emptied the children.
            m_expanded = value;

            OnExpandedChanged();
            OnPropertyChanged(nameof(Expanded));
          }
        }
      }

      protected readonly List<TItem> m_childs = new List<TItem>();

      protected LibraryItem(LibraryAspect<TLibrary, TItem, TItemOut> model)
      {
        m_model = model;
      }
      protected LibraryItem(LibraryAspect<TLibrary, TItem, TItemOut> model, ILibraryPath path)
      {
        m_model = model;

        LanguageSpec = path.LanguageSpec;
        // The title is derived from the endpoint of the path's Uri rather than supplied directly.
        Title = path.Uri.GetEndpointTitle();
        Uri = path.Uri;
        IsExpandable = true;

        m_path = path;
      }
      protected LibraryItem(LibraryAspect<TLibrary, TItem, TItemOut> model, ICode code)
      {
        m_model = model;

        LanguageSpec = code.LanguageSpec;
        Title = code.Title;
        // The code's Uri may be null, in which case EmptyUri is stored.
        Uri = code.Uri ?? StorageExtensions.EmptyUri;

        m_code = code;
      }

      public void SetParent(TItem item)
      {
        // AddChildItem does not set Parent, so the aspect calls this right after adding each
        // child.
        Parent = item;
      }

      public virtual void Expand()
      {
        // Only marks the item as expanded. The children must already have been added by the
        // aspect's ExpandItemAsync.
        Expanded = true;
      }
      public virtual void Reduce()
      {
        foreach (var item in m_childs)
        {
          // Each child gets the removal hook before it is disposed. Disposing a child also
          // disposes its own descendants through Dispose(bool), so a whole subtree is released
          // here.
          OnItemRemoving(item);

          item.Dispose();
        }
        m_childs.Clear();
        Expanded = false;
      }

      public bool TryGetPath(out ILibraryPath path)
      {
        path = m_path;
        return path != null;
      }
      public bool TryGetCode(out ICode code)
      {
        code = m_code;
        return code != null;
      }

      /// <inheritdoc/>
      public void AddChildItem(TItem item)
      {
        // The hook runs before the child joins the list. Nothing here checks for duplicates.
        OnItemAdding(item);

        m_childs.Add(item);
      }

      /// <inheritdoc/>
      public LibraryItemExpandStates GetExpandStates()
      {
        // Covers every descendant but not this item itself. Only expandable items are recorded,
        // and only the first one seen for each Uri.
        var states = new LibraryItemExpandStates();
        GetStates(states, this);
        return states;
      }

      /// <inheritdoc/>
      public bool TryFindRecursiveBreadthFirst(ILibraryPath path, out TItem item)
      {
        // Direct children are checked first, then each child's subtree is searched in turn using
        // the same rule. For root children A and B, a match among B's children wins over one among
        // A's children, but a match deep in A's subtree wins over any match among B's
        // grandchildren. Paths are matched with ILibraryPath.Equals.
        item = default;

        //first search all the direct childs, breadth before depth
        foreach (var child in m_childs)
        {
          if (!child.TryGetPath(out var child_path)) continue;
          if (!child_path.Equals(path)) continue;

          item = child;
          return true;
        }

        //if no item is found with the search above we perform a Depth-first searching
        foreach (var child in m_childs)
        {
          if (!child.TryFindRecursiveBreadthFirst(path, out var child_selected)) continue;

          item = child_selected;
          return true;
        }

        return false;
      }
      /// <inheritdoc/>
      public bool TryFindRecursiveBreadthFirst(ICode code, out TItem item)
      {
        // Same search order as the path overload, matching stored codes with ICode.Equals.
        item = default;

        //first search all the direct childs, breadth before depth
        foreach (var child in m_childs)
        {
          if (!child.TryGetCode(out var child_code)) continue;
          if (!child_code.Equals(code)) continue;

          item = child;
          return true;
        }

        //if no item is found with the search above we perform a Depth-first searching
        foreach (var child in m_childs)
        {
          if (!child.TryFindRecursiveBreadthFirst(code, out var child_selected)) continue;

          item = child_selected;
          return true;
        }

        return false;
      }
      /// <inheritdoc/>
      public IEnumerable<TItem> GetSelectedChildrenRecursiveBreadthFirst()
      {
        //first collect all the direct childs, breadth before depth
        foreach (var child in m_childs.Where(i => i.IsSelected))
        {
          // Evaluated lazily. Selected direct children come out first, then each child's selected
          // descendants in child order. A node is yielded only by its parent's call, so each
          // selected node appears once.
          yield return child;
        }

        //lastly we perform a Depth-first collecting
        foreach (var child in m_childs)
        {
          foreach (var child_selected in child.GetSelectedChildrenRecursiveBreadthFirst())
          {
            yield return child_selected;
          }
        }
      }
      /// <inheritdoc/>
      public void SelectChildrenRecursive(bool select)
      {
        // Affects descendants only, not this item. Each actual change notifies the model, and the
        // model debounces these into one selection notification.
        foreach (var child in m_childs)
        {
          if (child.IsSelected == !select)
            child.IsSelected = select;

          child.SelectChildrenRecursive(select);
        }
      }

      /// <inheritdoc/>
      protected void GetStates(LibraryItemExpandStates states, ILibraryItem item)
      {
        // Walks every level through ILibraryItem.Children. AddItem decides which nodes are kept.
        foreach (var child in item.Children)
        {
          states.AddItem(child);
          GetStates(states, child);
        }
      }

      /// <inheritdoc/>
      protected virtual void OnItemAdding(TItem item) { }

      /// <inheritdoc/>
      protected virtual void OnItemRemoving(TItem item) { }

      /// <inheritdoc/>
      protected virtual void OnIsSelectedChanged()
      {
        // An override that does not call this stops HasSelected, SelectedCode and SelectedPath
        // from being re-announced for this item.
        m_model.ItemSelectedChanged();
      }

      /// <inheritdoc/>
      protected virtual void OnIsExpandableChanged() { }

      /// <inheritdoc/>
      protected virtual void OnExpandedChanged() { }

      /// <summary>
      /// Equality and the hash code use Title only, so two items with the same title in different
      /// folders compare equal. Title is never null because its setter normalises null.
      /// </summary>
      public virtual bool Equals(ILibraryItem other)
      {
        if (other is null) return false;

        return Title == other.Title;
      }
      public override bool Equals(object obj) => Equals(obj as ILibraryItem);
      public override int GetHashCode() => this.Title.GetHashCode();

      /// <inheritdoc/>
      protected override void Dispose(bool disposing)
      {
        // Setting Parent to default raises a Parent property notification during disposal.
        if (disposing)
        {
          //because all items in the childs collection
          //have an extra binding to the parent item
          //we must dispose all those items manualy
          if (m_childs is not null)
            foreach (var child in m_childs)
              child.Dispose();

          m_childs?.Clear();

          m_path = default;
          m_code = default;
          Parent = default;
        }
      }

      /// <inheritdoc/>
      protected TModel GetModel<TModel>() where TModel : LibraryAspect<TLibrary, TItem, TItemOut>
      {
        // Throws InvalidCastException when the owning model is not a TModel.
        return (TModel)m_model;
      }
    }
    /// <summary>
    /// Holds the top-level items, which are the children of the aspect's hidden root. The static
    /// helpers mirror the item-level searches but start from this list.
    /// </summary>
    public class LibraryItemsCollection : ListAspect<TItem>, IListAspect<TItemOut>
    {
      /// <summary>
      /// Stops at the first selected item found in traversal order, so no full walk is needed when
      /// something near the top is selected.
      /// </summary>
      public bool HasSelection =>
        GetSelectedRecursiveBreadthFirst(m_items).Any();

      /// <inheritdoc/>
      public bool TryFindItem(ILibraryPath path, out TItem item)
      {
        item = default;
        // Uses the same order as the item-level search: top-level items first, then each subtree
        // in turn.
        if (TryFindRecursiveBreadthFirst(path, m_items, out var child_item))
        {
          item = child_item;
          return true;
        }
        return false;
      }
      /// <inheritdoc/>
      public bool TryFindItem(ICode code, out TItem item)
      {
        item = default;
        if (TryFindRecursiveBreadthFirst(code, m_items, out var child_item))
        {
          item = child_item;
          return true;
        }
        return false;
      }

      /// <inheritdoc/>
      public bool TryGetFirstSelected(out TItem selected)
      {
        selected = default;
        // The first item is taken from the traversal order, which puts top-level selections before
        // nested ones.
        var _selected = GetSelectedRecursiveBreadthFirst(m_items).FirstOrDefault();
        if (_selected is not null)
        {
          selected = _selected;
          return true;
        }
        return false;
      }
      /// <inheritdoc/>
      public bool TryGetSelected(out IEnumerable<TItem> selected)
      {
        selected = default;
        // Materialised into an array so the result is a snapshot. An empty selection returns false
        // and leaves the output null.
        var _selected = GetSelectedRecursiveBreadthFirst(m_items).ToArray();
        if (_selected.Length > 0)
        {
          selected = _selected;
          return true;
        }
        return false;
      }

      /// <inheritdoc/>
      public void UnSelect()
      {
        // Clears selection on the top-level items and every descendant.
        UnSelectRecursive(m_items);
      }

      public override void Reset(IEnumerable<TItem> newItems)
      {
        // Existing items are disposed, which disposes their subtrees, before the new items are
        // installed.
        foreach (var item in m_items.ToArray())
          item.Dispose();

        base.Reset(newItems);
      }

      /// <summary>
      /// Hands out the same list as the interface type. TItem is a reference type implementing
      /// TItemOut, so the list can be exposed covariantly.
      /// </summary>
      IEnumerable<TItemOut> IListAspect<TItemOut>.GetItems() => m_items;
      /// <inheritdoc/>
      protected static bool TryFindRecursiveBreadthFirst(ILibraryPath path, IEnumerable<TItem> items, out TItem item)
      {
        // Checks the given sequence first, then each item's subtree in order. This is the
        // collection-level counterpart of LibraryItem.TryFindRecursiveBreadthFirst.
        item = default;

        //first search all the direct childs, breadth before depth
        foreach (var child in items)
        {
          if (!child.TryGetPath(out var child_path)) continue;
          if (!child_path.Equals(path)) continue;

          item = child;
          return true;
        }

        //if no item is found with the search above we perform a Depth-first searching
        foreach (var child in items)
        {
          if (!child.TryFindRecursiveBreadthFirst(path, out var child_selected)) continue;

          item = child_selected;
          return true;
        }

        return false;
      }
      /// <inheritdoc/>
      protected static bool TryFindRecursiveBreadthFirst(ICode code, IEnumerable<TItem> items, out TItem item)
      {
        item = default;

        //first search all the direct childs, breadth before depth
        foreach (var child in items)
        {
          if (!child.TryGetCode(out var child_code)) continue;
          if (!child_code.Equals(code)) continue;

          item = child;
          return true;
        }

        //if no item is found with the search above we perform a Depth-first searching
        foreach (var child in items)
        {
          if (!child.TryFindRecursiveBreadthFirst(code, out var child_selected)) continue;

          item = child_selected;
          return true;
        }

        return false;
      }
      /// <inheritdoc/>
      protected static IEnumerable<TItem> GetSelectedRecursiveBreadthFirst(IEnumerable<TItem> items)
      {
        //first collect all the direct childs, breadth before depth
        foreach (var child in items.Where(i => i.IsSelected))
        {
          // Selected top-level items come out first, then the selected descendants of each item in
          // order.
          yield return child;
        }

        //lastly we perform a Depth-first collecting
        foreach (var child in items)
        {
          foreach (var child_selected in child.GetSelectedChildrenRecursiveBreadthFirst())
          {
            yield return child_selected;
          }
        }
      }

      /// <inheritdoc/>
      protected virtual void UnSelectRecursive(IEnumerable<TItem> items)
      {
        foreach (var item in items)
        {
          // The check avoids touching items that are already unselected. Descendants are then
          // cleared whatever this item's own state is.
          if (item.IsSelected)
            item.IsSelected = false;

          item.SelectChildrenRecursive(false);
        }
      }
    }
    /// <summary>
    /// Records which folders were expanded so a rebuilt tree can reopen them. New items match old
    /// ones by path Uri, not by object identity.
    /// </summary>
    public class LibraryItemExpandStates
    {
      protected class ItemComparer : IEqualityComparer<ILibraryItem>
      {
        /// <summary>
        /// Items without a path never compare equal, even to themselves, so code items can never be
        /// found here.
        /// </summary>
        public bool Equals(ILibraryItem left, ILibraryItem right)
        {
          if (left is null) return false;
          if (!left.TryGetPath(out var left_path)) return false;

          if (right is null) return false;
          if (!right.TryGetPath(out var right_path)) return false;

          return left_path.Uri.Equals(right_path.Uri);
        }

        /// <summary>
        /// Items without a path all hash to zero, which is harmless because their Equals always
        /// fails.
        /// </summary>
        public int GetHashCode(ILibraryItem obj)
        {
          if (obj is null) return 0;
          if (!obj.TryGetPath(out var path)) return 0;

          return path.Uri.GetHashCode();
        }
      }

      /// <summary>
      /// Keys are compared by path Uri through ItemComparer, and each value is the item's Expanded
      /// flag at the time it was added.
      /// </summary>
      protected readonly Dictionary<ILibraryItem, bool> m_items = new Dictionary<ILibraryItem, bool>(new ItemComparer());

      /// <inheritdoc/>
      public void AddItem(ILibraryItem item)
      {
        // Non-expandable items are ignored. For a repeated Uri, the first item added keeps its
        // recorded flag.
        if (!item.IsExpandable) return;
        if (m_items.ContainsKey(item)) return;

        m_items.Add(item, item.Expanded);
      }
      /// <inheritdoc/>
      public bool TryGetValue(ILibraryItem item, out bool expanded)
      {
        return m_items.TryGetValue(item, out expanded);
      }
    }

    /// <summary>
    /// One id per aspect, so IsLibraryChanging pops exactly the progress message it pushed.
    /// </summary>
    protected readonly Guid m_libChangingMsgId = Guid.NewGuid();
    /// <summary>
    /// Coalesces bursts of item selection changes into one OnSelectedChanged call, using an
    /// interval of 50 passed to EventDebouncer.
    /// </summary>
    protected readonly EventDebouncer m_selectdebouncer;
    /// <summary>
    /// RefreshLibrary takes a token from here and returns Skip when that token is cancelled after
    /// expanding.
    /// </summary>
    protected readonly AutoTokenSource m_refreshTokens = new AutoTokenSource();
    /// <summary>
    /// When it has a value, BeginLibraryEvents copies it to the library's EventsFilter before
    /// enabling events.
    /// </summary>
    protected LibraryEventFilter? m_eventFilter;
    /// <summary>
    /// Exists only while a library is adopted. BeginDebouncer creates it and EndDebouncer disposes
    /// it.
    /// </summary>
    protected EventDebouncer m_debouncer;
    protected TLibrary m_library;
    protected LibraryItemsCollection m_items = new LibraryItemsCollection();
    protected TItem m_current;
    /// <summary>
    /// Hidden root built from the library's first path. Its children are what m_items shows.
    /// </summary>
    protected TItem m_root;
    protected MessageStack m_messages = new MessageStack();
    protected bool m_isLibChanging = false;
    protected LanguageSpec m_specFilter = LanguageSpec.Any;
    protected LibraryAspectSearchCriteria m_searchOptions = LibraryAspectSearchCriteria.None;
    protected string m_searchTerm = string.Empty;

    /// <inheritdoc/>
    public bool HasSearchTerm => !string.IsNullOrWhiteSpace(m_searchTerm);
    /// <inheritdoc/>
    public bool HasLanguageFilter => m_specFilter != LanguageSpec.Any;
    /// <inheritdoc/>
    public string SearchTerm
    {
      get => m_searchTerm;
      set
      {
        // Null is stored as an empty string. A whitespace-only term is stored as given, but
        // HasSearchTerm treats it as no term.
        var newValue = value ?? string.Empty;
        if (m_searchTerm?.Equals(newValue) ?? false) return;

        m_searchTerm = newValue;
        OnPropertyChanged(nameof(SearchTerm));
        OnPropertyChanged(nameof(HasSearchTerm));

        // The returned task is not awaited, so the setter returns before the refresh finishes.
        RefreshLibrary();
      }
    }

    /// <inheritdoc/>
    public bool HasLibrary => m_library is not null;
    /// <summary>
    /// Also true when no library is adopted, because null is not an IStorageSiteMutableLibrary.
    /// </summary>
    public bool HasReadOnlyLibrary => m_library is not IStorageSiteMutableLibrary mutable_library || mutable_library.IsReadOnly;
    public bool HasSelected => HasLibrary && m_items.HasSelection;
    /// <summary>
    /// Turning this on pushes a Refreshing progress message under m_libChangingMsgId, and turning
    /// it off pops that message. CanChange is re-announced because it is derived from this flag.
    /// </summary>
    public bool IsLibraryChanging
    {
      get { return m_isLibChanging; }
      protected set
      {
        if (m_isLibChanging != value)
        {
          m_isLibChanging = value;

          if (m_isLibChanging)
            m_messages.Push(new ProgressMessage(m_libChangingMsgId, ProgressMessageKind.Refreshing));
          else
            m_messages.Pop(m_libChangingMsgId);

          OnPropertyChanged(nameof(IsLibraryChanging));
          OnPropertyChanged(nameof(CanChange));
        }
      }
    }

    public bool CanChange => !IsLibraryChanging;

    /// <inheritdoc/>
    public LanguageSpec LanguageFilter
    {
      get => m_specFilter;
      set
      {
        // Null becomes LanguageSpec.Any. A changed value triggers an unawaited refresh, and
        // FilterCodes then applies the new spec.
        var newValue = value ?? LanguageSpec.Any;
        if (m_specFilter?.Equals(newValue) ?? false) return;

        m_specFilter = newValue;
        OnPropertyChanged(nameof(LanguageFilter));
        OnPropertyChanged(nameof(HasLanguageFilter));

        RefreshLibrary();
      }
    }

    ILibrary ILibraryAspect<TItemOut>.Library => Library;
    public TLibrary Library => m_library;
    IListAspect<TItemOut> ILibraryAspect<TItemOut>.Items => m_items;
    public ListAspect<TItem> Items => m_items;

    public ILibraryPath SelectedPath
    {
      get
      {
        // Only the first selected item counts. If it is a code item this returns null, even when a
        // later selected item has a path.
        if (m_items.TryGetFirstSelected(out var selected))
        {
          if (selected.TryGetPath(out var path))
            return path;
        }
        return default;
      }
    }
    public ICode SelectedCode
    {
      get
      {
        // Returns null when the first selected item is a path item, mirroring SelectedPath.
        if (m_items.TryGetFirstSelected(out var selected))
        {
          if (selected.TryGetCode(out var code))
            return code;
        }
        return default;
      }
    }

    public MessageStack Messages
    {
      get => m_messages;
      set
      {
        if (m_messages == value) return;

        // Null is replaced by a fresh stack. A progress message already pushed stays on the old
        // stack.
        m_messages = value ?? new MessageStack();
        this.OnPropertyChanged(nameof(Messages));
      }
    }

    protected LibraryAspect()
    {
      // OnSelectedChanged is reached only after the debounce, and always through the subclass's
      // InvokeEvent.
      m_selectdebouncer = new EventDebouncer(() =>
      {
        InvokeEvent(OnSelectedChanged);
      }, 50);
    }

    /// <inheritdoc/>
    Task<Result> ILibraryAspect<TItemOut>.Expand(TItemOut item)
    {
      // Only the aspect's own item type is accepted. Any other TItemOut implementation raises
      // ArgumentTypeException.
      if (item is TItem i)
      {
        return ExpandItem(i);
      }
      throw new ArgumentTypeException(nameof(item), typeof(TItem));
    }
    public virtual async Task<Result> ExpandItem(TItem item)
    {
      // The current search filter, if any, is applied to the traversal. Cancellation is not
      // possible on this path.
      IsLibraryChanging = true;
      _ = TryGetLibrarySearchFilter(out var filter);
      var res = await ExpandLibraryItem(item, CancellationToken.None, filter);
      IsLibraryChanging = false;
      return res;
    }

    /// <inheritdoc/>
    Task<Result> ILibraryAspect<TItemOut>.Reduce(TItemOut item)
    {
      if (item is TItem i)
      {
        return ReduceItem(i);
      }
      throw new ArgumentTypeException(nameof(item), typeof(TItem));
    }
    public virtual async Task<Result> ReduceItem(TItem item)
    {
      // Reduction runs without a cancellation token, and IsLibraryChanging brackets the awaited
      // work.
      IsLibraryChanging = true;
      var res = await ReduceLibraryItem(item, CancellationToken.None);
      IsLibraryChanging = false;
      return res;
    }

    /// <inheritdoc/>
    public virtual Task<Result> Reload()
    {
      // If the term was not already empty, the SearchTerm setter starts a refresh of its own
      // before this one runs.
      SearchTerm = string.Empty;
      return RefreshLibrary();
    }

    /// <inheritdoc/>
    public virtual IEnumerable<ILibraryPath> GetPaths()
    {
      // Returns an empty sequence when no library is adopted. Otherwise the library's own paths
      // are returned without filtering.
      if (!HasLibrary) return Enumerable.Empty<ILibraryPath>();
      return m_library.GetPaths();
    }
    /// <inheritdoc/>
    public virtual IEnumerable<ICode> GetCodes()
    {
      if (!HasLibrary) return Enumerable.Empty<ICode>();
      return m_library.GetCodes();
    }

    /// <inheritdoc/>
    public bool TryGetSelected(out IEnumerable<TItemOut> selected)
    {
      selected = default;
      {
        // The out variable is typed IEnumerable<TItem>, which selects the protected overload. Its
        // result is then exposed covariantly as TItemOut.
        if (TryGetSelected(out IEnumerable<TItem> _selected))
        {
          selected = _selected;
          return true;
        }
      }
      return false;
    }
    /// <inheritdoc/>
    public bool TryFind(ILibraryPath path, out TItemOut item)
    {
      item = default;
      {
        // Delegates to the protected overload, which searches m_items.
        if (TryFind(path, out TItem _selected))
        {
          item = _selected;
          return true;
        }
      }
      return false;
    }

    /// <inheritdoc/>
    public bool TryFind(ICode code, out TItemOut item)
    {
      item = default;
      {
        if (TryFind(code, out TItem _selected))
        {
          item = _selected;
          return true;
        }
      }
      return false;
    }

    /// <inheritdoc/>
    public void UnSelect()
    {
      // Clears the whole tree's selection through the items collection.
      m_items.UnSelect();
    }

    /// <inheritdoc/>
    protected bool TryGetFirstSelected(out TItem selected)
    {
      selected = default;
      {
        // Thin wrapper over the collection's first-selected lookup.
        if (m_items.TryGetFirstSelected(out var _selected))
        {
          selected = _selected;
          return true;
        }
      }
      return false;
    }
    /// <inheritdoc/>
    protected bool TryGetSelected(out IEnumerable<TItem> selected)
    {
      selected = default;
      {
        // An empty selection yields false and a null sequence.
        if (m_items.TryGetSelected(out var _selected))
        {
          selected = _selected;
          return true;
        }
        return false;
      }
    }
    /// <inheritdoc/>
    protected bool TryFind(ILibraryPath path, out TItem item)
    {
      // Top-level items are searched first, then each subtree.
      return m_items.TryFindItem(path, out item);
    }
    /// <inheritdoc/>
    protected bool TryFind(ICode code, out TItem item)
    {
      return m_items.TryFindItem(code, out item);
    }

    /// <inheritdoc/>
    protected virtual async Task<Result> AdoptLibrary(TLibrary library)
    {
      // Adopting the same library returns Ok and changes nothing. Otherwise the filters are reset
      // without starting a refresh, and the old library is unsubscribed before the switch.
      var result = Result.Ok;

      if (EqualityComparer<TLibrary>.Default.Equals(m_library, library))
        return result;

      ResetLanguageFilter();
      ResetSearchFilter();

      if (m_library is not null)
      {
        EndLibraryOnChanged(m_library);
        EndLibraryEvents(m_library);
        EndDebouncer();
      }

      m_library = library;

      if (m_library is not null)
      {
        IsLibraryChanging = true;
        // The initial expansion is awaited before change events and the debouncer are enabled, so
        // it cannot trigger a refresh of its own.
        result = await ExpandLibrary(CancellationToken.None);
        IsLibraryChanging = false;

        BeginDebouncer();
        BeginLibraryEvents(m_library);
        BeginLibraryOnChanged(m_library);
      }

      OnPropertyChanged(nameof(Library));
      OnPropertyChanged(nameof(HasLibrary));
      OnPropertyChanged(nameof(HasSelected));
      OnPropertyChanged(nameof(HasReadOnlyLibrary));

      return result;
    }
    /// <inheritdoc/>
    protected virtual async Task<Result> DropLibrary()
    {
      // The library is unsubscribed and the filters are reset before ReduceLibrary disposes the
      // tree and empties the list.
      if (m_library is not null)
      {
        EndLibraryOnChanged(m_library);
        EndLibraryEvents(m_library);
        EndDebouncer();
      }

      ResetLanguageFilter();
      ResetSearchFilter();

      m_library = default;

      IsLibraryChanging = true;
      var result = await ReduceLibrary(CancellationToken.None);
      IsLibraryChanging = false;

      OnPropertyChanged(nameof(Library));
      OnPropertyChanged(nameof(HasLibrary));
      OnPropertyChanged(nameof(HasReadOnlyLibrary));

      return result;
    }
    /// <inheritdoc/>
    protected virtual async Task<Result> RefreshLibrary()
    {
      // Each refresh takes a new token. When that token is cancelled after expanding, the refresh
      // returns Skip instead of the expansion result.
      var token = m_refreshTokens.NextToken();

      IsLibraryChanging = true;
      var result = await ExpandLibrary(token);
      if (token.IsCancellationRequested)
        return Result.Skip();
      IsLibraryChanging = false;

      return result;
    }
    /// <inheritdoc/>
    protected virtual async Task<Result> ExpandLibrary(CancellationToken token)
    {
      // Builds a complete new tree beside the old one. The expand states of the current tree are
      // captured first, then the new root is expanded, the saved states are reapplied, and finally
      // the visible list is swapped. First() throws InvalidOperationException when the library has
      // no paths.
      var res = Result.Ok;

      if (m_library is not null)
      {
        var expandStates = m_root?.GetExpandStates() ?? new LibraryItemExpandStates();

        var prevRoot = m_root;
        var root = CreateItem(m_library.GetPaths().First());
        // m_root is cleared while the new tree is built, and is assigned the new root only once
        // the swap succeeds.
        m_root = default;

        var _ = TryGetLibrarySearchFilter(out ILibraryFilter filter);

        res = await ExpandLibraryItem(root, token, filter);
        // A cancelled build disposes the partial tree and returns Skip, so m_items keeps its
        // previous items.
        if (token.IsCancellationRequested)
        {
          root.Dispose();
          return Result.Skip();
        }

        if (res.Success)
        {
          // If folder U was expanded before, the new item with the same Uri is found in
          // expandStates with true and is expanded again. Nested folders are restored in the same
          // walk.
          await SetExpandStatesAsync(expandStates, root, token, filter);
          if (token.IsCancellationRequested)
          {
            root.Dispose();
            return Result.Skip();
          }

          foreach (var item in root.Children)
            item.SetParent(default);
          if (token.IsCancellationRequested)
          {
            root.Dispose();
            return Result.Skip();
          }

          // Reset disposes the old top-level items. The previous root is then disposed and the new
          // root becomes current.
          m_items.Reset(root.Children);
          prevRoot?.Dispose();
          m_root = root;
        }
      }
      else
      {
        // With no library, the visible list is emptied and Ok is returned.
        m_items.Clear();
      }
      return res;
    }
    /// <inheritdoc/>
    protected virtual Task<Result> ReduceLibrary(CancellationToken token)
    {
      // The token is ignored. Disposing the root releases the whole tree before the list is
      // cleared.
      m_root?.Dispose();
      m_root = default;
      m_items.Clear();

      return Task.FromResult(Result.Ok);
    }

    /// <inheritdoc/>
    protected virtual async Task<Result> ExpandLibraryItem(TItem item, CancellationToken token,
      ILibraryFilter filter)
    {
      // Only expandable path items are processed while a library is adopted, and anything else
      // returns Ok. The fast library is given the chance to load the path before the shelf is
      // traversed, and the item is marked expanded only when filling its children succeeded.
      var res = Result.Ok;

      if (HasLibrary && item.TryGetPath(out var _path) && item.IsExpandable)
      {
        var path = _path;

        await ExpandFastLibrary(path, token, filter);
        if (res.Success)
        {
          res = await ExpandItemAsync(item, path, token, filter);
          if (res.Success)
          {
            item.Expand();
          }
        }
      }
      return res;
    }
    /// <inheritdoc/>
    protected virtual async Task<Result> ReduceLibraryItem(TItem item, CancellationToken token)
    {
      // Mirrors ExpandLibraryItem: the fast library unloads the path first, then ReduceItem
      // disposes the children and clears Expanded.
      var res = Result.Ok;

      if (HasLibrary && item.TryGetPath(out var _path) && item.IsExpandable)
      {
        var path = _path;

        await ReduceFastLibrary(path, token);
        if (res.Success)
        {
          res = await ReduceItemAsync(item, path, token);
          if (res.Success)
          {
            item.Reduce();
          }
        }
      }
      return res;
    }

    /// <inheritdoc/>
    protected virtual Task<Result> ExpandItemAsync(TItem item, ILibraryPath path, CancellationToken token, ILibraryFilter filter)
    {
      try
      {
        // Traverse is called with the filter only when a search filter exists. An exception thrown
        // here is logged and returned as a failed Result.
        var shelf = (filter is null) ? m_library.Traverse(path) : m_library.Traverse(path, filter);
        return ExpandItemAsync(item, shelf, token);
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error refreshing library item: {path} | {e}");
        return Task.FromResult(Result.Fail(e.Message, e));
      }
    }
    /// <inheritdoc/>
    protected virtual Task<Result> ExpandItemAsync(TItem item, ILibraryShelf shelf, CancellationToken token)
    {
      //filter the paths and create library items
      foreach (var path in FilterPaths(shelf.GetPaths()))
      {
        // Path children are added before code children, each group in the order given by its
        // filter. Cancellation is checked before each child is created.
        if (token.IsCancellationRequested) break;

        var path_item = CreateItem(path);
        item.AddChildItem(path_item);
        path_item.SetParent(item);
      }
      //filter the codes and create code items
      foreach (var code in FilterCodes(shelf.GetCodes()))
      {
        if (token.IsCancellationRequested) break;

        var code_item = CreateItem(code);
        item.AddChildItem(code_item);
        code_item.SetParent(item);
      }

      //if the token is in cancel request we must return showing a skip
      if (token.IsCancellationRequested)
      {
        // A cancelled fill removes and disposes whatever children were already added, so no
        // half-filled folder is left.
        item.Reduce();
        return Task.FromResult(Result.Skip());
      }

      return Task.FromResult(Result.Ok);
    }
    /// <inheritdoc/>
    protected virtual Task<Result> ReduceItemAsync(TItem item, ILibraryPath path, CancellationToken token)
    {
      // No extra work in the base class; ReduceLibraryItem does the actual reduction.
      return Task.FromResult(Result.Ok);
    }

    /// <inheritdoc/>
    protected virtual IEnumerable<ILibraryPath> FilterPaths(IEnumerable<ILibraryPath> paths)
    {
      // Paths are not filtered here, only ordered with LibraryPathSorterByUriEndpoint.
      return paths.OrderBy(p => p, new LibraryPathSorterByUriEndpoint());
    }
    /// <inheritdoc/>
    protected virtual IEnumerable<ICode> FilterCodes(IEnumerable<ICode> codes)
    {
      // Codes with LanguageSpec.Any are always dropped. Any other code is kept only when
      // m_specFilter.Matches its spec, and rejected codes become null and are removed by OfType.
      // The kept codes are sorted by title.
      return codes.Select(c =>
      {
        if (c.LanguageSpec == LanguageSpec.Any) return null;
        return m_specFilter.Matches(c.LanguageSpec) ? c : null;
      }).OfType<ICode>().OrderBy(c => c.Title);
    }

    protected virtual bool TryGetLibrarySearchFilter(out ILibraryFilter searchFilter)
    {
      searchFilter = default;
      // Yields no filter when the term is empty or whitespace, or when the criteria cannot be
      // built from the term.
      if (HasSearchTerm && TryGetCriteria(out var criteria))
      {
        searchFilter = new SearchCriteriaLibraryFilter(criteria);
        return true;
      }
      return false;
    }
    /// <inheritdoc/>
    protected virtual bool TryGetCriteria(out LibraryAspectSearchCriteria criteria)
    {
      // The configured search options are combined with the current term.
      return m_searchOptions.TryWithSearchTerm(m_searchTerm, out criteria);
    }

    /// <inheritdoc/>
    protected virtual void OnSelectedChanged()
    {
      // These three are re-announced together because all are derived from the selection.
      OnPropertyChanged(nameof(HasSelected));
      OnPropertyChanged(nameof(SelectedCode));
      OnPropertyChanged(nameof(SelectedPath));
    }

    /// <inheritdoc/>
    protected virtual void OnLibraryChanged(ILibrary a)
    {
      // Does nothing when no debouncer exists, which is the case while no library is adopted.
      m_debouncer?.OnEventOccured();
    }

    protected void ItemSelectedChanged()
    {
      // Many items changing selection in a row result in a single debounced notification.
      m_selectdebouncer.OnEventOccured();
    }

    protected Task<Result> ExpandFastLibrary(ILibraryPath path)
    {
      // Uses the current search filter, and the call cannot be cancelled.
      _ = TryGetLibrarySearchFilter(out ILibraryFilter filter);
      return ExpandFastLibrary(path, CancellationToken.None, filter);
    }
    protected async Task<Result> ExpandFastLibrary(ILibraryPath path, CancellationToken token, ILibraryFilter filter)
    {
      var res = Result.Ok;
      // Only libraries implementing IFastLibrary take part, and a path that is already expanded is
      // skipped. Failures are logged and returned as a failed Result instead of being thrown.
      if (m_library is IFastLibrary fastLib)
      {
        if (!fastLib.IsExpanded(path))
        {
          try
          {
            if (filter is not null)
              await fastLib.Expand(path, filter, token);
            else
              await fastLib.Expand(path, token);
          }
          catch (Exception e)
          {
            RhinoCode.Logger.Error($"Error expanding path {path} of library {fastLib} | {e}");
            res = Result.Fail(e.Message, e);
          }
        }
      }
      return res;
    }
    protected async Task<Result> ReduceFastLibrary(ILibraryPath path, CancellationToken token)
    {
      var res = Result.Ok;
      // The synchronous Reduce runs on the thread pool. Any failure is written into res through
      // the closure before the task completes.
      if (m_library is IFastLibrary fastLib)
      {
        if (fastLib.IsExpanded(path))
        {
          await Task.Run(() =>
          {
            try
            {
              fastLib.Reduce(path, token);
            }
            catch (Exception e)
            {
              RhinoCode.Logger.Error($"Error reducing path {path} of library {fastLib} | {e}");
              res = Result.Fail(e.Message, e);
            }
          });
        }
      }
      return res;
    }
    protected async Task SetExpandStatesAsync(LibraryItemExpandStates states, TItem item, CancellationToken token, ILibraryFilter filter)
    {
      // Walks the new tree depth first. Expanding a child adds its children, and the following
      // recursive call then visits them. For A expanded with A/B expanded, A is filled first, then
      // B is found among A's new children and filled. A cancelled walk reduces the child it was
      // expanding and stops.
      if (item is null)
        throw new ArgumentNullException(nameof(item));

      foreach (var child in item.Children.OfType<TItem>())
      {
        if (states.TryGetValue(child, out var expanded) && expanded)
        {
          await ExpandLibraryItem(child, token, filter);
          if (token.IsCancellationRequested)
          {
            child.Reduce();
            return;
          }
        }
        await SetExpandStatesAsync(states, child, token, filter);
      }
    }

    /// <inheritdoc/>
    protected void ResetSearchFilter()
    {
      // The field is written directly instead of through SearchTerm, so no refresh is started.
      m_searchTerm = string.Empty;
      OnPropertyChanged(nameof(SearchTerm));
      OnPropertyChanged(nameof(HasSearchTerm));
    }

    /// <inheritdoc/>
    protected void ResetLanguageFilter()
    {
      // The field is written directly instead of through LanguageFilter, so no refresh is started.
      m_specFilter = LanguageSpec.Any;
      OnPropertyChanged(nameof(LanguageFilter));
      OnPropertyChanged(nameof(HasLanguageFilter));
    }

    /// <inheritdoc/>
    protected void BeginLibraryEvents(TLibrary library)
    {
      if (library is null) return;

      // The event filter must be applied before events are switched on.
      if (m_eventFilter.HasValue)
        library.EventsFilter = m_eventFilter.Value;

      library.Events = true;
    }
    /// <inheritdoc/>
    protected void EndLibraryEvents(TLibrary library)
    {
      if (library is null) return;

      // Only turns library events off. The Changed subscription is handled separately by
      // EndLibraryOnChanged.
      library.Events = false;
    }

    /// <inheritdoc/>
    protected void BeginLibraryOnChanged(TLibrary library)
    {
      if (library is null) return;

      // Paired with EndLibraryOnChanged. The debouncer unsubscribes and resubscribes around each
      // refresh.
      library.Changed += OnLibraryChanged;
    }
    /// <inheritdoc/>
    protected void EndLibraryOnChanged(TLibrary library)
    {
      if (library is null) return;

      library.Changed -= OnLibraryChanged;
    }

    /// <inheritdoc/>
    protected void BeginDebouncer()
    {
      // The debounced action reads m_library when it runs, not when it is created. It unsubscribes
      // from Changed while refreshing, so changes caused by the refresh itself do not schedule
      // another refresh, and resubscribes afterwards.
      if (m_library is null) return;
      m_debouncer = new EventDebouncer(() =>
      {
        InvokeEvent(async () =>
        {
          EndLibraryOnChanged(m_library);
          await RefreshLibrary();
          BeginLibraryOnChanged(m_library);
        });
      }, 250);
    }
    /// <inheritdoc/>
    protected void EndDebouncer()
    {
      // Disposes the debouncer and clears the field, so OnLibraryChanged does nothing until
      // BeginDebouncer runs again.
      m_debouncer?.Dispose();
      m_debouncer = default;
    }

    /// <inheritdoc/>
    protected abstract void InvokeEvent(Action action);
    /// <inheritdoc/>
    protected abstract TItem CreateItem(ILibraryPath path);
    /// <inheritdoc/>
    protected abstract TItem CreateItem(ICode code);
  }
}
