/*
 * Shows a code library as a tree of expandable items and keeps that tree in step with the library,
 * its filters and the user's selection. The library is adopted, rebuilt or dropped only while a
 * token from the shared AutoTaskLock is held, and that lock's busy state drives a progress
 * message. A plain rebuild takes the library's first path as an unseen root and expands it; its
 * children become the list the UI sees. When a search term is set and the library is an
 * IFastLibrary, a Visitor collects matching codes in small batches and grows a tree of folder
 * branches instead. Change events from the library and selection changes on items both pass
 * through debouncers before anything is refreshed or announced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Base for an aspect that owns one library at a time; TItem is the concrete node type, and it must
/// derive from the nested LibraryItem and also be a TItemOut so it can be handed out through the
/// interface.
/// </summary>
public abstract class LibraryAspect<TLibrary, TFilters, TItem, TItemOut>
  : AspectWithPrefs, ILibraryAspect<TItemOut>
  where TLibrary :
    ILibrary
  where TFilters :
    ILibraryFiltersAspect
  where TItem :
    LibraryAspect<TLibrary, TFilters, TItem, TItemOut>.LibraryItem, TItemOut
  where TItemOut :
    ILibraryItem
{
  /// <summary>
  /// Shared key for the error and progress entries this aspect pushes onto m_libMessages, so each
  /// Pop removes only the entry this instance pushed.
  /// </summary>
  protected readonly Guid               m_msgId      = Guid.NewGuid();
  /// <summary>
  /// Merges bursts of item selection changes into one OnSelectedChanged call, run through
  /// InvokeEvent.
  /// </summary>
  protected readonly EventDebouncerByDelay m_selectdebouncer;
  protected          LibraryItemsCollection m_items      = new();
  protected readonly TFilters           m_filters;
  protected          MessageStack       m_libMessages = new();
  /// <summary>
  /// Applied to the library only when it has a value; otherwise the library keeps whatever events
  /// filter it already has.
  /// </summary>
  protected          LibraryEventFilter? m_eventFilter;
  /// <summary>
  /// Exists only while a library is adopted; BeginDebouncer creates it and EndDebouncer disposes
  /// it.
  /// </summary>
  protected          EventDebouncerByDelay? m_debouncer;

  protected TLibrary? m_library;
  protected TItem?    m_current;
  protected TItem?    m_root;
  protected ICode?           m_preview;
  protected string           m_title           = string.Empty;
  /// <summary>
  /// Delay handed to the library-change debouncer when BeginDebouncer creates it.
  /// </summary>
  protected int              m_libChangedDelay = 50;
  protected bool             m_watchLibrary;
  protected bool             m_hasErrors;
  /// <summary>
  /// When true, SetExpandStatesAsync removes children whose expansion failed, so they do not stay
  /// in the tree as empty folders.
  /// </summary>
  protected bool             m_dropEmptyPaths = true;
  protected bool             m_isLibChanging;
  /// <summary>
  /// Cleared around m_filters.Reset so that the filter property changes raised by the reset do not
  /// each start a RefreshLibrary.
  /// </summary>
  protected bool             m_canRefresh = true;

  /// <summary>
  /// Serializes adopt, drop, filter, visit and navigate operations, as well as item expand and
  /// reduce; its IsBusy is bound to IsLibraryChanging.
  /// </summary>
  protected readonly AutoTaskLock Lock = new();

  protected LibraryAspect()
  {
    m_selectdebouncer = new EventDebouncerByDelay(
      () => InvokeEvent(OnSelectedChanged), 50);
    // CreateFilterAspect is abstract and is called from this base constructor, so the override
    // runs before the derived constructor body and cannot rely on fields that body sets.
    m_filters = CreateFilterAspect();

    // While the lock is busy, IsLibraryChanging is true and a Refreshing progress message sits on
    // the library message stack.
    this.Bind<bool>(v => IsLibraryChanging = v, (INotifier)Lock, "IsBusy");
    // Changing any of these three filter properties rebuilds the tree through RefreshLibrary,
    // unless m_canRefresh is false.
    Bind(() => RefreshLibrary(), (INotifier)m_filters, "LanguageFilter");
    Bind(() => RefreshLibrary(), (INotifier)m_filters, "EnumerateUnknowns");
    Bind(() => RefreshLibrary(), (INotifier)m_filters, "SearchTerm");
  }

  public string Title
  {
    get => m_title;
    protected set
    {
      var val = value ?? string.Empty;
      if (m_title != val)
      {
        m_title = val;
        OnPropertyChanged(nameof(Title));
      }
    }
  }

  public bool HasErrors
  {
    get => m_hasErrors;
    protected set
    {
      if (m_hasErrors != value)
      {
        m_hasErrors = value;

        // Turning the flag on pushes one error entry under m_msgId; turning it off pops that same
        // entry, so the stack holds at most one error from this flag.
        if (m_hasErrors)
          m_libMessages.Push(new Message(m_msgId, MessageKind.Error));
        else
          m_libMessages.Pop(m_msgId);


        OnPropertyChanged(nameof(HasErrors));
      }
    }
  }

  public bool HasLibrary => m_library is not null;

  /// <summary>
  /// True when there is no library, or when the library is not mutable storage, or when it is
  /// mutable but reports itself read-only.
  /// </summary>
  public bool HasReadOnlyLibrary =>
    m_library is not IStorageSiteLibraryMutable mutable || mutable.IsReadOnly;

  /// <summary>
  /// Walks the whole item tree until the first selected item, so the cost grows with tree size.
  /// </summary>
  public bool HasSelected => HasLibrary && m_items.HasSelection;

  public bool IsLibraryChanging
  {
    get => m_isLibChanging;
    protected set
    {
      if (m_isLibChanging != value)
      {
        m_isLibChanging = value;

        if (m_isLibChanging)
          m_libMessages.Push(new ProgressMessage(
            m_msgId,
            ProgressMessageKind.Refreshing));
        else m_libMessages.Pop(m_msgId);

        OnPropertyChanged(nameof(IsLibraryChanging));
      }
    }
  }

  public bool WatchLibrary
  {
    get => m_watchLibrary;
    set
    {
      if (m_watchLibrary != value)
      {
        m_watchLibrary = value;
        OnPropertyChanged(nameof(WatchLibrary));

        // Switching events off and back on reapplies the events filter and the new watch flag to
        // the current library; both calls do nothing when no library is set.
        EndLibraryEvents(m_library);
        BeginLibraryEvents(m_library);
      }
    }
  }

  /// <summary>
  /// Both selection getters read only the first selected item, so with several items selected the
  /// rest are ignored.
  /// </summary>
  public ILibraryPath? SelectedPath =>
    m_items.TryGetFirstSelected(out var item) && item!.TryGet(out ILibraryPath? path)
      ? path
      : null;

  public ICode? SelectedCode =>
    m_items.TryGetFirstSelected(out var item) && item!.TryGet(out ICode? code)
      ? code
      : null;

  public ICode? Preview
  {
    get => m_preview;
    set
    {
      if (m_preview == value)
        return;

      m_preview = value;
      OnPropertyChanged(nameof(Preview));
    }
  }

  public MessageStack LibraryMessages
  {
    get => m_libMessages;
    set
    {
      if (m_libMessages == value)
        return;

      // A null assignment is replaced with an empty stack, so LibraryMessages is never null.
      m_libMessages = value ?? new MessageStack();
      OnPropertyChanged(nameof(LibraryMessages));
    }
  }

  IListAspect<TItemOut> ILibraryAspect<TItemOut>.Items => m_items;

  /// <inheritdoc />
  public virtual Task<bool> Reload() => RefreshLibrary();

  /// <inheritdoc/>
  public virtual Task<ILibraryShelf?> GetBaseShelf()
  {
    // Traverse with no arguments returns the library's base shelf; with no library the result is
    // null.
    if (HasLibrary)
      return Task.FromResult<ILibraryShelf?>(m_library!.Traverse());

    return Task.FromResult((ILibraryShelf?)null);
  }

  /// <inheritdoc/>
  public virtual Task<ILibraryPath[]> GetPaths() =>
    Task.FromResult((m_library?.GetPaths() ?? Enumerable.Empty<ILibraryPath>())
      .ToArray());

  /// <inheritdoc/>
  public virtual Task<ICode[]> GetCodes() =>
    Task.FromResult((m_library?.GetCodes() ?? Enumerable.Empty<ICode>()).ToArray());

  /// <inheritdoc/>
  public virtual Task Visit(ILibraryVisitor visitor, CancellationToken token)
  {
    // With no library the visitor is never called, not even Begin or End.
    if (m_library is null)
      return Task.CompletedTask;

    // Fast libraries run their own visit; the visitor and token go straight through to it.
    if (m_library is IFastLibrary fast)
      return fast.Visit(visitor, token);

    // Other libraries get a flat synchronous walk: Begin, every path, every code, then End; the
    // token is not checked.
    visitor.Begin();
    foreach (var path in m_library.GetPaths())
      visitor.Visit(path);
    foreach (var code in m_library.GetCodes())
      visitor.Visit(code);
    visitor.End();
    return Task.CompletedTask;
  }

  public bool TryPreviewSelected()
  {
    // Leaves Preview unchanged and returns false when nothing is selected or the first selected
    // item is a folder path rather than code.
    if (!m_items.TryGetFirstSelected(out var i) || !i!.TryGet(out ICode? code)) return false;
    Preview = code;
    return true;
  }

  public bool TryPreview(ILibraryItem? item)
  {
    if (item?.TryGet(out ICode? code) != true)
      return false;

    Preview = code;
    return true;
  }

  public void UnSelect() => m_items.UnSelect();

  #region Finding Stuff

  /// <summary>
  /// The explicit interface members below only adapt the protected finders to the interface's item
  /// types; they all search the items currently in the tree.
  /// </summary>
  bool ILibraryAspect.TryGetFirstSelected(out ILibraryItem? selected)
  {
    selected = null;
    if (TryGetFirstSelected(out var item))
    {
      selected = item;
      return true;
    }

    return false;
  }

  bool ILibraryAspect<TItemOut>.TryGetFirstSelected(
    out TItemOut? selected)
  {
    selected = default;
    if (TryGetFirstSelected(out var item))
    {
      selected = item;
      return true;
    }

    return false;
  }

  protected bool TryGetFirstSelected(out TItem? selected)
  {
    selected = default;
    if (m_items.TryGetFirstSelected(out var item))
    {
      selected = item;
      return true;
    }

    return false;
  }

  bool ILibraryAspect.TryGetSelected(
    out IEnumerable<ILibraryItem>? selected)
  {
    selected = null;
    if (TryGetSelected(out var item))
    {
      selected = item;
      return true;
    }

    return false;
  }

  bool ILibraryAspect<TItemOut>.TryGetSelected(
    out IEnumerable<TItemOut>? selected)
  {
    selected = null;
    if (TryGetSelected(out var item))
    {
      selected = item;
      return true;
    }

    return false;
  }

  protected bool TryGetSelected(out IEnumerable<TItem>? selected)
  {
    selected = null;
    if (m_items.TryGetSelected(out var item))
    {
      selected = item;
      return true;
    }

    return false;
  }

  bool ILibraryAspect.TryFind(
    ILibraryPath path,
    out ILibraryItem? item)
  {
    item = null;
    if (TryFind(path, out var i))
    {
      item = i;
      return true;
    }

    return false;
  }

  bool ILibraryAspect<TItemOut>.TryFind(
    ILibraryPath path,
    out TItemOut? item)
  {
    item = default;
    if (TryFind(path, out var i))
    {
      item = i;
      return true;
    }

    return false;
  }

  /// <summary>
  /// Searches only items already built; paths inside folders that are not expanded are not found.
  /// </summary>
  protected bool TryFind(ILibraryPath path, out TItem? item) =>
    m_items.TryFindItem(path, out item);

  bool ILibraryAspect.TryFind(ICode code, out ILibraryItem? item)
  {
    item = null;
    if (TryFind(code, out var i))
    {
      item = i;
      return true;
    }

    return false;
  }

  bool ILibraryAspect<TItemOut>.TryFind(
    ICode code,
    out TItemOut? item)
  {
    item = default;
    if (TryFind(code, out var i))
    {
      item = i;
      return true;
    }

    return false;
  }

  protected bool TryFind(ICode code, out TItem? item) =>
    m_items.TryFindItem(code, out item);

  bool ILibraryAspect.TryFind(Guid id, out ILibraryItem? item)
  {
    item = null;
    if (TryFind(id, out var i))
    {
      item = i;
      return true;
    }

    return false;
  }

  bool ILibraryAspect<TItemOut>.TryFind(Guid id, out TItemOut? item)
  {
    item = default;
    if (TryFind(id, out var i))
    {
      item = i;
      return true;
    }

    return false;
  }

  protected bool TryFind(Guid id, out TItem? item) =>
    m_items.TryFindItem(id, out item);

  #endregion

  #region Library Handling

  /// <summary>
  /// Builds the visitor used for search results; it reads the search term from the filters when it
  /// is created.
  /// </summary>
  protected virtual Visitor GetLibraryVisitor() => new(this, m_filters);

  protected Task<bool> AdoptLibrary(TLibrary library) =>
    AdoptLibrary(library, GetExpandStates(false));

  /// <summary>
  /// Replaces the current library: it resets filters, detaches the old library, builds the new
  /// tree, then attaches events. Returns false when the lock token is cancelled or the root fails
  /// to expand.
  /// </summary>
  protected async Task<bool> AdoptLibrary(
    TLibrary library,
    IExpandStates<TItem> expandStates)
  {
    var res = true;
    // Adopting the library already held does nothing and reports success without taking the lock.
    if ((object?)m_library == (object?)library)
      return res;

    var token = await Lock.AwaitNextToken();
    if (token.IsCancellationRequested)
      return false;

    try
    {
      // Resetting the filters raises the property changes bound in the constructor; m_canRefresh
      // blocks the refreshes those would start, since the tree is rebuilt below anyway.
      m_canRefresh = false;
      m_filters.Reset();
      m_canRefresh = true;

      // The old library's handlers, events and debouncer are removed before the field is replaced,
      // so its late change events cannot refresh the new tree.
      if (m_library is not null)
      {
        EndLibraryOnChanged(m_library);
        EndLibraryEvents(m_library);
        EndDebouncer();
      }

      m_library = library;
      // The filter result is ignored; when no filter is available the out value goes to
      // ExpandLibrary as given.
      m_filters.TryGetFilter(out var filter);
      res = await ExpandLibrary(
        m_library,
        expandStates ?? AnyExpanded<TItem>.Reduced(),
        filter,
        token);

      if (token.IsCancellationRequested)
        return false;

      // Events are attached only after the tree is built, so changes raised during the build do
      // not queue a refresh.
      BeginDebouncer();

      BeginLibraryEvents(m_library);
      BeginLibraryOnChanged(m_library);

      OnPropertyChanged(nameof(HasLibrary));
      OnPropertyChanged(nameof(HasSelected));
      OnPropertyChanged(nameof(HasReadOnlyLibrary));
    }
    finally
    {
      Lock.Release(token);
    }

    return res;
  }

  /// <summary>
  /// Detaches the library, empties the tree and then resets filters; returns false when there is no
  /// library or the token is cancelled.
  /// </summary>
  protected async Task<bool> DropLibrary()
  {
    if (m_library is null)
      return false;

    var token = await Lock.AwaitNextToken();
    if (token.IsCancellationRequested)
      return false;

    var res = false;
    try
    {
      if (m_library is not null)
      {
        EndLibraryOnChanged(m_library);
        EndLibraryEvents(m_library);
        EndDebouncer();
      }

      m_library = default;
      res = await ReduceLibrary(token);

      if (token.IsCancellationRequested)
        return false;

      OnPropertyChanged(nameof(HasLibrary));
      OnPropertyChanged(nameof(HasReadOnlyLibrary));

      // Filters are reset after the library is cleared, and refreshes stay blocked during the
      // reset, so no filter change tries to refresh an empty aspect.
      m_canRefresh = false;
      m_filters.Reset();
      m_canRefresh = true;
    }
    finally
    {
      Lock.Release(token);
    }

    return res;
  }

  /// <summary>
  /// Chooses how to rebuild: a search term on a fast library uses the Visitor, and every other case
  /// rebuilds the tree, with all paths expanded when a search term exists.
  /// </summary>
  protected Task<bool> RefreshLibrary()
  {
    if (!m_canRefresh)
      return Task.FromResult(false);

    if (m_filters.HasSearchTerm && m_library is IFastLibrary lib)
      return VisitLibrary(lib);

    return FilterLibrary(m_filters.HasSearchTerm);
  }

  /// <summary>
  /// Rebuilds the tree from the root. Example: with no filter and expandPaths false,
  /// GetExpandStates(false) yields the Reduced states, so only the top level is built; with a
  /// filter or a search term, every path is expanded.
  /// </summary>
  protected async Task<bool> FilterLibrary(bool expandPaths)
  {
    if (m_library is null)
      return false;

    var token = await Lock.AwaitNextToken();
    if (token.IsCancellationRequested)
      return false;

    var res = false;
    try
    {
      ILibraryFilter? filter;

      IExpandStates<TItem> expandStates;
      // TryGetFilter is always called, so filter is assigned even when expandPaths alone selects
      // the expanded states.
      if (m_filters.TryGetFilter(out filter) || expandPaths)
        expandStates = AnyExpanded<TItem>.Expanded();
      else
        expandStates = GetExpandStates(expandPaths);

      res = await ExpandLibrary(m_library, expandStates, filter, token);

      if (token.IsCancellationRequested)
        return false;
    }
    finally
    {
      Lock.Release(token);
    }

    return res;
  }

  /// <summary>
  /// Search mode: the visitor clears the items in Begin and adds matches in batches, so the list
  /// fills in gradually instead of being swapped in at once.
  /// </summary>
  protected async Task<bool> VisitLibrary(IFastLibrary fastLib)
  {
    if (m_library is null)
      return false;


    var token = await Lock.AwaitNextToken();
    if (token.IsCancellationRequested)
      return false;

    try
    {
      // The visitor is disposed when this block exits, even if the visit throws or is cancelled.
      using var visitor = GetLibraryVisitor();

      await fastLib.Visit(visitor, token);

      if (token.IsCancellationRequested)
        return false;
    }
    finally
    {
      Lock.Release(token);
    }

    return true;
  }

  /// <summary>
  /// Expands folders until the item for code is present in the tree; returns true once it is found.
  /// </summary>
  protected async Task<bool> NavigateTo(ICode code)
  {
    if (m_library is null)
      return false;

    var token = await Lock.AwaitNextToken();
    if (token.IsCancellationRequested)
      return false;

    var res = false;
    try
    {
      m_filters.TryGetFilter(out var filter);
      res = await ExpandToRecursive(m_items, code, filter, token);

      if (token.IsCancellationRequested)
        return false;
    }
    finally
    {
      Lock.Release(token);
    }

    return res;
  }

  /// <summary>
  /// Builds a fresh root for the library and swaps it in only on success; on failure or
  /// cancellation the new root is disposed and the visible items are left as they were.
  /// </summary>
  protected async Task<bool> ExpandLibrary(
    TLibrary library,
    IExpandStates<TItem> expandStates,
    ILibraryFilter? filter,
    CancellationToken token)
  {
    var prevRoot = m_root;
    // The first path the library reports is used as the root; an empty path list makes First
    // throw.
    var path = library.GetPaths().First();
    var root = CreateItem(path);
    // m_root stays null until the new tree is complete, so no caller sees a half-built root
    // through it.
    m_root = null;
    if (!await root.TryExpandItem(token, filter) || token.IsCancellationRequested)
    {
      root.Dispose();
      return false;
    }

    // Reapplies expand states to the new items; matching is by path Uri, because every item here
    // is a new instance.
    await SetExpandStatesAsync(expandStates, root, token, filter);

    if (token.IsCancellationRequested)
    {
      root.Dispose();
      return false;
    }

    // The root itself is not listed; its children become the top-level items. Resetting the
    // collection disposes the items it held before.
    m_items.Reset(root.Children);
    prevRoot?.Dispose();
    m_root = root;
    OnLibraryExpanded();
    return true;
  }

  /// <summary>
  /// Reduces the old root when one exists and then clears the items; it returns true in every case.
  /// </summary>
  protected async Task<bool> ReduceLibrary(CancellationToken token)
  {
    var prevRoot = m_root;
    if (prevRoot is not null)
      await prevRoot.TryReduceItem(token);

    m_root = null;
    m_items.Reset();
    OnLibraryReduced();
    return true;
  }

  /// <summary>
  /// Searches the tree for code, expanding folders along the way; folders it opened that did not
  /// lead to the code are reduced again, so the tree ends up unchanged except along the path that
  /// was found.
  /// </summary>
  protected async Task<bool> ExpandToRecursive(
    IEnumerable<TItem> items,
    ICode code,
    ILibraryFilter? filter,
    CancellationToken token)
  {
    // Checks every item at this level before going deeper, so a match close to the top is found
    // without expanding anything.
    foreach (var item in items)
    {
      if (item.TryGet(out ICode? c) && c!.Equals(code))
        return true;
    }

    foreach (var item in items)
    {
      // The state before this call decides whether the folder is reduced afterwards; a folder the
      // user had already opened stays open.
      var wasExpanded = item.Expanded;
      if (item.IsExpandable && !item.Expanded)
      {
        await item.TryExpandItem(token, filter);
        if (token.IsCancellationRequested)
          return false;
      }

      // Recurses into the children even when expansion failed; an unexpanded item has no children,
      // so that call returns false.
      if (await ExpandToRecursive(item.Children, code, filter, token)) return true;

      if (!wasExpanded)
        await item.TryReduceItem(token);
    }

    return false;
  }

  /// <summary>
  /// Overload that takes the current filter from the filter aspect, if one is available.
  /// </summary>
  protected Task<bool> ExpandFastLibrary(ILibraryPath path, CancellationToken token)
  {
    m_filters.TryGetFilter(out var filter);
    return ExpandFastLibrary(path, token, filter);
  }

  protected async Task<bool> ExpandFastLibrary(
    ILibraryPath path,
    CancellationToken token,
    ILibraryFilter? filter)
  {
    var res = true;
    // Only fast libraries need this preparation step; for any other library it is skipped and the
    // result stays true.
    if (m_library is IFastLibrary fastLib)
      try
      {
        if (filter is not null)
          await fastLib.Expand(path, filter, token);
        else
          await fastLib.Expand(path, token);
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error(
          $"Error expanding path {path} of library {fastLib} | {e}"
        );
        res = false;
      }

    return res;
  }

  protected async Task<bool> ReduceFastLibrary(ILibraryPath path)
  {
    var res = true;
    // The reduce runs on a pool thread through Task.Run; an exception is logged and turned into
    // false instead of being rethrown.
    if (m_library is IFastLibrary fastLib)
      await Task.Run(() =>
      {
        try
        {
          fastLib.Reduce(path);
        }
        catch (Exception e)
        {
          RhinoCode.Logger.Error(
            $"Error reducing path {path} of library {fastLib} | {e}"
          );
          res = false;
        }
      });

    return res;
  }

  /// <summary>
  /// Walks the tree depth-first and expands each child that the states mark as expanded. A child
  /// that ends up not expanded is removed when m_dropEmptyPaths is set.
  /// </summary>
  protected async Task SetExpandStatesAsync(
    IExpandStates<TItem> states,
    TItem item,
    CancellationToken token,
    ILibraryFilter? filter)
  {
    // Copies the children first, because DropChild removes items from the list while this loop
    // runs.
    var children = item.Children.OfType<TItem>().ToArray();
    foreach (var child in children)
    {
      if (states.TryGetExpanded(child, out var didExpand)
          && didExpand)
      {
        await child.TryExpandItem(token, filter);
        if (token.IsCancellationRequested)
        {
          // On cancellation the child just expanded is reduced again and the whole walk stops,
          // leaving the rest as it was.
          await child.TryReduceItem(token);
          return;
        }

        if (m_dropEmptyPaths && !child.Expanded)
          ((ILibraryParentOnly)item).DropChild(child);
      }

      // Recursion goes into every child; children that were not expanded have no children, so
      // nothing further happens for them.
      await SetExpandStatesAsync(states, child, token, filter);
    }
  }

  /// <summary>
  /// Only keepExpanded true reads the states from the current root; false, or a missing root, gives
  /// the Reduced states.
  /// </summary>
  protected virtual IExpandStates<TItem> GetExpandStates(bool keepExpanded)
  {
    if (keepExpanded)
    {
      var states = m_root?.GetExpandStates();
      return states ?? AnyExpanded<TItem>.Reduced();
    }

    return AnyExpanded<TItem>.Reduced();
  }

  protected virtual void OnSelectedChanged()
  {
    OnPropertyChanged(nameof(HasSelected));
    OnPropertyChanged(nameof(SelectedCode));
    OnPropertyChanged(nameof(SelectedPath));
  }

  /// <summary>
  /// Library change events only poke the debouncer; the actual refresh happens in the callback set
  /// up by BeginDebouncer.
  /// </summary>
  protected virtual void OnLibraryChanged(ILibrary a) =>
    m_debouncer?.OnEventOccured();

  protected virtual void OnLibraryExpanded()
  {
  }

  protected virtual void OnLibraryReduced()
  {
  }

  protected virtual void BeginLibraryEvents(TLibrary? library)
  {
    if (library is null)
      return;

    // The filter is set before Events is switched on, so the first events already use it.
    if (m_eventFilter.HasValue)
      library.EventsFilter = m_eventFilter.Value;
    library.Events = m_watchLibrary;
  }

  protected virtual void EndLibraryEvents(TLibrary? library)
  {
    if (library is null)
      return;

    library.Events = false;
  }

  protected virtual void BeginLibraryOnChanged(TLibrary? library)
  {
    if (library is null)
      return;

    // Begin and End must be paired: subscribing twice without an End makes every library change
    // trigger OnLibraryChanged twice.
    library.Changed += OnLibraryChanged;
  }

  protected virtual void EndLibraryOnChanged(TLibrary? library)
  {
    if (library is null)
      return;

    library.Changed -= OnLibraryChanged;
  }

  /// <summary>
  /// Every selection change on any item goes through the debouncer, so selecting many items raises
  /// the three selection property changes only once.
  /// </summary>
  protected void OnItemSelectedChanged(LibraryItem item) =>
    m_selectdebouncer.OnEventOccured();

  protected void BeginDebouncer()
  {
    if (m_library is null)
      return;

    // Created only when a library exists; each burst of library changes leads to one refresh after
    // m_libChangedDelay.
    m_debouncer = new EventDebouncerByDelay(
      () => InvokeEvent(
        async () =>
        {
          // The handler is detached during the refresh, so changes the refresh itself causes in
          // the library do not start another refresh, and it is reattached afterwards.
          EndLibraryOnChanged(m_library);
          await RefreshLibrary();
          BeginLibraryOnChanged(m_library);
        }), m_libChangedDelay);
  }

  protected void EndDebouncer()
  {
    m_debouncer?.Dispose();
    m_debouncer = null;
  }

  /// <summary>
  /// Runs the action in the context the derived class chooses; the debouncers and the Visitor use
  /// it for every change they make to the items.
  /// </summary>
  protected abstract void InvokeEvent(Action action);

  protected abstract TFilters CreateFilterAspect();

  protected abstract TItem CreateItem(Uri uri);

  protected abstract TItem CreateItem(ILibraryPath path);

  protected abstract TItem CreateItem(ICode code);

  /// <summary>
  /// Disposing the aspect disposes the lock but does not detach the library or its debouncer.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing)
      Lock.Dispose();

    base.Dispose(disposing);
  }

  #endregion

  #region Item

  /// <summary>
  /// Node in the library tree: a folder path, a code leaf, or a generic folder made from a bare
  /// Uri; it owns its children and disposes them when it drops them.
  /// </summary>
  public abstract class LibraryItem
    : Expandable, ILibraryItem, IVisitBranchItem, ILibraryParentOnly
  {
    protected readonly LibraryAspect<TLibrary, TFilters, TItem, TItemOut> m_model;
    /// <summary>
    /// Set only by the Uri constructor.
    /// </summary>
    protected readonly bool                      m_generic;
    protected readonly ILibraryPath?                     m_path;
    protected readonly ICode?                            m_code;

    /// <summary>
    /// Null for top-level items, because AdoptChild sets no parent when the adopting item's path is
    /// the root.
    /// </summary>
    protected TItem? m_parent;
    protected bool   m_isSelected;

    /// <summary>
    /// Owned children; DropChildren and DropChild dispose the items they remove.
    /// </summary>
    protected readonly List<TItem> m_childs = new();

    protected LanguageSpec m_langSpec = LanguageSpec.Any;
    protected string       m_title    = string.Empty;
    protected Uri          m_uri      = StorageExtensions.EmptyUri;

    protected LibraryItem(LibraryAspect<TLibrary, TFilters, TItem, TItemOut> model) =>
      m_model = model;

    /// <summary>
    /// Path items can be expanded; their title comes from the last segment of the path Uri.
    /// </summary>
    protected LibraryItem(
      LibraryAspect<TLibrary, TFilters, TItem, TItemOut> model,
      ILibraryPath path)
    {
      m_model        = model;
      m_isExpandable = true;
      m_path         = path;
      LanguageSpec   = path.LanguageSpec;
      Title          = path.Uri.GetName();
      Uri            = path.Uri;
    }

    /// <summary>
    /// Code items are leaves; a code without a Uri gets the empty Uri.
    /// </summary>
    protected LibraryItem(
      LibraryAspect<TLibrary, TFilters, TItem, TItemOut> model,
      ICode code)
    {
      m_model      = model;
      m_code       = code;
      LanguageSpec = code.LanguageSpec;
      Title        = code.Title;
      Uri          = code.Uri ?? StorageExtensions.EmptyUri;
    }

    /// <summary>
    /// Starts out marked expanded and wraps the Uri in a new LibraryPath; this constructor does not
    /// set a model, so TryGetModel fails and expand, reduce and selection forwarding do nothing for
    /// such items.
    /// </summary>
    protected LibraryItem(Uri uri)
    {
      m_generic      = true;
      m_isExpandable = true;
      m_isExpanded   = true;
      m_path         = new LibraryPath(uri);
      LanguageSpec   = LanguageSpec.Any;
      Title          = uri.GetName();
      Uri            = uri;
    }

    protected abstract string GetExpandErrorMessage();
    protected abstract string GetReduceErrorMessage();

    ILibraryItem? ILibraryItem.Parent => m_parent;

    public TItem? Parent
    {
      get => m_parent;
      protected set
      {
        if (m_parent == value)
          return;

        m_parent = value;
        OnPropertyChanged(nameof(Parent));
      }
    }

    IEnumerable<ILibraryItem>         ILibraryItem.Children => m_childs;
    public   IEnumerable<TItem> Children        => m_childs;

    public bool TryGet(out ILibraryPath? path)
    {
      path = m_path;
      return path is not null;
    }

    public bool TryGet(out ICode? code)
    {
      code = m_code;
      return code is not null;
    }

    public LanguageSpec LanguageSpec
    {
      get => m_langSpec;
      protected set
      {
        var val = value ?? LanguageSpec.Any;
        if (m_langSpec?.Equals(val) == true)
          return;

        m_langSpec = val;
        OnPropertyChanged(nameof(LanguageSpec));
      }
    }

    public string Title
    {
      get => m_title;
      protected set
      {
        var val = value ?? string.Empty;
        if (m_title?.Equals(val) == true)
          return;

        m_title = val;
        OnPropertyChanged(nameof(Title));
      }
    }

    public Uri Uri
    {
      get => m_uri;
      protected set
      {
        var val = value ?? StorageExtensions.EmptyUri;
        if (m_uri?.Equals(val) == true)
          return;

        m_uri = val;
        OnPropertyChanged(nameof(Uri));
      }
    }

    public bool IsSelected
    {
      get => m_isSelected;
      set
      {
        if (m_isSelected != value)
        {
          m_isSelected = value;

          OnIsSelectedChanged();
          OnPropertyChanged(nameof(IsSelected));
        }
      }
    }

    /// <summary>
    /// Items that cannot be expanded ignore the toggle; the others reduce when expanded and expand
    /// otherwise.
    /// </summary>
    public Task TryToggleExpand() =>
      IsExpandable ? Expanded ? TryReduce() : TryExpand() : Task.CompletedTask;

    public virtual async Task TryExpand()
    {
      if (TryGetModel(out LibraryAspect<TLibrary, TFilters, TItem, TItemOut> model))
      {
        // User-driven expansion holds the aspect lock, so it never overlaps a rebuild of the tree.
        var token = await model.Lock.AwaitNewToken();
        try
        {
          model.m_filters.TryGetFilter(out var filter);
          await TryExpandItem(token, filter);
        }
        finally
        {
          model.Lock.Release(token);
        }
      }
    }

    public virtual async Task TryReduce()
    {
      if (TryGetModel(out LibraryAspect<TLibrary, TFilters, TItem, TItemOut> model))
      {
        var token = await model.Lock.AwaitNewToken();
        try
        {
          // Reduction is started with no cancellation, so it always runs to the end once it has
          // begun.
          await TryReduceItem(CancellationToken.None);
        }
        finally
        {
          model.Lock.Release(token);
        }
      }
    }

    /// <summary>
    /// Records the states of all descendants, not of this item itself, keyed by path Uri through
    /// LibraryItemComparer.
    /// </summary>
    public IExpandStates<TItem> GetExpandStates()
    {
      var states = new ExpandStates<TItem>(new LibraryItemComparer());
      GetStates(states, (TItem)this);
      return states;
    }

    /// <summary>
    /// Succeeds only when the item has a model and that model is of type TModel.
    /// </summary>
    protected bool TryGetModel<TModel>(out TModel model)
      where TModel : LibraryAspect<TLibrary, TFilters, TItem, TItemOut>
    {
      model = (m_model as TModel)!;
      return model is not null;
    }

    /// <summary>
    /// Sets the flag only where it differs, so each item that actually changes raises its own
    /// change and selection events once.
    /// </summary>
    public void SelectChildrenRecursive(bool select)
    {
      foreach (var child in m_childs)
      {
        if (child.IsSelected == !select)
          child.IsSelected = select;

        child.SelectChildrenRecursive(select);
      }
    }

    /// <summary>
    /// Rebuilds this item's children from the library. Requires a model that holds a library, a
    /// path, and IsExpandable; otherwise it returns false and leaves the item as it is.
    /// </summary>
    public virtual async Task<bool> TryExpandItem(
      CancellationToken token,
      ILibraryFilter? filter)
    {
      if (!TryGetModel(out LibraryAspect<TLibrary, TFilters, TItem, TItemOut> model) || !model.HasLibrary)
        return false;

      if (!TryGet(out ILibraryPath? path) || !IsExpandable)
        return false;

      // Fast libraries load the path first; a failure here skips the traverse and sets an error
      // message on the item.
      var do_expand = await model.ExpandFastLibrary(path!, token, filter);
      if (token.IsCancellationRequested)
        return false;

      // Existing children are dropped in every case once the preparation step ran, so a failed
      // expansion leaves the item empty and marked not expanded.
      DropChildren();
      if (do_expand)
      {
        do_expand = TryTraverse(model, path!, filter);
      }
      else
        Message = new Message(
          m_msgId,
          GetExpandErrorMessage(),
          MessageKind.Error);

      SetExpanded(do_expand);
      return do_expand;
    }

    /// <summary>
    /// Mirrors TryExpandItem: it asks a fast library to unload the path, drops the children, and
    /// marks the item not expanded even when the unload failed.
    /// </summary>
    public virtual async Task<bool> TryReduceItem(CancellationToken token)
    {
      if (!TryGetModel(out LibraryAspect<TLibrary, TFilters, TItem, TItemOut> model) || !model.HasLibrary)
        return false;

      if (!TryGet(out ILibraryPath? path) || !IsExpandable)
        return false;

      var do_reduce = await model.ReduceFastLibrary(path!);
      if (token.IsCancellationRequested)
        return false;

      DropChildren();
      if (!do_reduce)
        Message = new Message(
          m_msgId,
          GetReduceErrorMessage(),
          MessageKind.Error);

      SetExpanded(false);
      return do_reduce;
    }

    /// <summary>
    /// Only children that implement IVisitBranchItem are candidates when the Visitor looks up an
    /// existing branch.
    /// </summary>
    IEnumerable<IVisitBranchItem> IVisitBranchItem.GetChildBranches()
    {
      return m_childs.OfType<IVisitBranchItem>();
    }

    bool IVisitBranchItem.TryGet(out ILibraryPath? path)
    {
      return TryGet(out path);
    }

    /// <summary>
    /// The cast requires that branches built by the Visitor are TItem instances; CreateItem returns
    /// TItem, so they are.
    /// </summary>
    void IVisitBranchItem.AddBranch(IVisitBranchItem branch) =>
      AdoptChild((TItem)branch);

    void IVisitBranchItem.AddLeaf(TItem leaf) => AdoptChild(leaf);

    /// <summary>
    /// Reached only through ILibraryParentOnly, so removing a single child stays hidden from the
    /// public surface of the item.
    /// </summary>
    void ILibraryParentOnly.DropChild(TItem item)
    {
      OnItemRemoving(item);
      m_childs.Remove(item);
      item.Dispose();
    }


    protected virtual void OnItemAdding(TItem item)
    {
    }

    protected virtual void OnItemRemoving(TItem item)
    {
    }

    protected virtual void OnIsSelectedChanged()
    {
      if (TryGetModel(out LibraryAspect<TLibrary, TFilters, TItem, TItemOut> model))
        model.OnItemSelectedChanged(this);
    }

    /// <summary>
    /// Reads the shelf under path, using the filtered overload when a filter is given; any
    /// exception is logged and reported as false rather than rethrown.
    /// </summary>
    protected virtual bool TryTraverse(
      LibraryAspect<TLibrary, TFilters, TItem, TItemOut> model,
      ILibraryPath path,
      ILibraryFilter? filter)
    {
      try
      {
        var shelf = filter is not null
          ? model.m_library!.Traverse(path, filter)
          : model.m_library!.Traverse(path);
        Traverse(model, shelf);
        return true;
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error expanding library item: {path} | {e}");
        return false;
      }
    }

    protected virtual void Traverse(
      LibraryAspect<TLibrary, TFilters, TItem, TItemOut> model,
      ILibraryShelf shelf)
    {
      // Sub-paths are added before codes, so folders come first among the children, each group in
      // the order the filters return it.
      foreach (var subPath in model.m_filters.Filter(shelf.GetPaths()))
      {
        var subItem = model.CreateItem(subPath);
        AdoptChild(subItem);
      }

      foreach (var code in model.m_filters.Filter(shelf.GetCodes()))
      {
        var subItem = model.CreateItem(code);
        AdoptChild(subItem);
      }
    }

    /// <summary>
    /// Depth-first over descendants; the item passed in is not added itself.
    /// </summary>
    protected void GetStates(ExpandStates<TItem> states, TItem item)
    {
      foreach (var child in item.Children)
      {
        states.AddItem(child);
        GetStates(states, child);
      }
    }

    protected void AdoptChild(TItem item)
    {
      OnItemAdding(item);
      m_childs.Add(item);
      // Children of the root item get no parent, which matches ExpandLibrary listing the root's
      // children as top-level items.
      item.Parent = m_path?.IsRoot == true ? default : (TItem)this;
    }

    /// <summary>
    /// Every child is told it is being removed and is disposed, which in turn drops its own
    /// children, so a whole subtree is released.
    /// </summary>
    protected void DropChildren()
    {
      foreach (var item in m_childs)
      {
        OnItemRemoving(item);
        item.Dispose();
      }

      m_childs.Clear();
    }

    /// <summary>
    /// Clears the parent reference as well, so a disposed item no longer points back into the tree.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        DropChildren();
        m_parent = default;
      }

      base.Dispose(disposing);
    }
  }

  #endregion

  #region Collection

  /// <summary>
  /// List of the top-level items with recursive search and selection helpers; the Reset overloads
  /// dispose the items they replace.
  /// </summary>
  protected class LibraryItemsCollection : ListAspect<TItem, TItemOut>
  {
    /// <summary>
    /// Any stops at the first selected item the lazy walk yields.
    /// </summary>
    public bool HasSelection =>
      GetSelectedRecursive(m_items).Any();

    public bool TryFindItem(ILibraryPath path, out TItem? item)
    {
      item = default;
      if (TryFindRecursive(path, m_items, out var i))
      {
        item = i;
        return true;
      }

      return false;
    }

    public bool TryFindItem(ICode code, out TItem? item)
    {
      item = default;
      if (TryFindRecursive(code, m_items, out var i))
      {
        item = i;
        return true;
      }

      return false;
    }

    public bool TryFindItem(Guid id, out TItem? item)
    {
      item = default;
      if (TryFindRecursive(id, m_items, out var i))
      {
        item = i;
        return true;
      }

      return false;
    }

    public bool TryGetFirstSelected(out TItem? selected)
    {
      selected = default;
      // The first selected item is the first one GetSelectedRecursive yields: selected items at
      // the top level come before any nested ones.
      var item = GetSelectedRecursive(m_items).FirstOrDefault();
      if (item is not null)
      {
        selected = item;
        return true;
      }

      return false;
    }

    public bool TryGetSelected(out IEnumerable<TItem>? selected)
    {
      selected = null;
      var items = GetSelectedRecursive(m_items).ToArray();
      if (items.Length != 0)
      {
        selected = items;
        return true;
      }
      return false;
    }

    public void UnSelect() => UnSelectRecursive(m_items);

    /// <summary>
    /// Merges visited items into the top level with expandable items first. The LINQ sort is
    /// stable, so within each group existing items keep their places ahead of new ones.
    /// </summary>
    public void AddVisited(IEnumerable<TItem> items)
    {
      var res = m_items
        .Concat(items)
        .OrderByDescending(i => i.IsExpandable)
        .ToArray();

      m_items.Reset(res);
    }

    /// <summary>
    /// Disposes the current top-level items, and with them their subtrees, before emptying the
    /// list.
    /// </summary>
    public void Reset()
    {
      foreach (var item in m_items)
        item.Dispose();
      m_items.RemoveAny();
    }

    public void Reset(TItem item)
    {
      foreach (var i in m_items)
        i.Dispose();
      m_items.ReplaceAny(item);
    }

    public void Reset(IEnumerable<TItem> items)
    {
      foreach (var item in m_items)
        item.Dispose();

      m_items.ReplaceAny(items);
    }

    /// <summary>
    /// Checks the whole level before descending, so the shallowest match wins; among nested
    /// matches, the earliest top-level subtree wins.
    /// </summary>
    protected static bool TryFindRecursive(
      ILibraryPath path,
      IEnumerable<TItem> items,
      out TItem? item)
    {
      item = default;
      foreach (var i in items)
      {
        if (!i.TryGet(out ILibraryPath? p) || !p!.Equals(path))
          continue;

        item = i;
        return true;
      }

      foreach (var i in items)
      {
        if (!TryFindRecursive(path, i.Children, out var r))
          continue;

        item = r;
        return true;
      }

      return false;
    }

    protected static bool TryFindRecursive(
      ICode code,
      IEnumerable<TItem> items,
      out TItem? item)
    {
      item = default;
      foreach (var i in items)
      {
        if (!i.TryGet(out ICode? c) || !c!.Equals(code))
          continue;

        item = i;
        return true;
      }

      foreach (var i in items)
      {
        if (!TryFindRecursive(code, i.Children, out var r))
          continue;

        item = r;
        return true;
      }

      return false;
    }

    protected static bool TryFindRecursive(
      Guid id,
      IEnumerable<TItem> items,
      out TItem? item)
    {
      item = default;
      foreach (var i in items)
      {
        // Only code items can match an id; folder items never do.
        if (!i.TryGet(out ICode? c) || c!.Id != id)
          continue;

        item = i;
        return true;
      }

      foreach (var i in items)
      {
        if (!TryFindRecursive(id, i.Children, out var r))
          continue;

        item = r;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Yields the selected items of this level first, then the selected descendants of each item in
    /// turn. Example: top level A and B, with B selected and A's child A1 selected, yields B and
    /// then A1.
    /// </summary>
    protected static IEnumerable<TItem> GetSelectedRecursive(IEnumerable<TItem> items)
    {
      foreach (var item in items.Where(i => i.IsSelected))
        yield return item;

      foreach (var item in items)
      foreach (var sub in GetSelectedRecursive(item.Children))
        yield return sub;
    }

    /// <summary>
    /// Clears top-level items and all their descendants; SelectChildrenRecursive changes only items
    /// that are still selected.
    /// </summary>
    protected virtual void UnSelectRecursive(IEnumerable<TItem> items)
    {
      foreach (var item in items)
      {
        if (item.IsSelected)
          item.IsSelected = false;

        item.SelectChildrenRecursive(false);
      }
    }
  }

  /// <summary>
  /// Two items are equal only when both have paths with equal Uris; code items never compare equal,
  /// not even to themselves.
  /// </summary>
  protected class LibraryItemComparer : IEqualityComparer<TItem>
  {
    public bool Equals(TItem? left, TItem? right)
    {
      if (left is not null
          && left.TryGet(out ILibraryPath? leftPath)
          && right is not null
          && right.TryGet(out ILibraryPath? rightPath))
        return leftPath!.Uri.Equals(rightPath!.Uri);
      return false;
    }

    /// <summary>
    /// Items without a path all hash to 0, which is consistent with them never being equal.
    /// </summary>
    public int GetHashCode(TItem obj) =>
      obj is not null && obj.TryGet(out ILibraryPath? path) ? path!.Uri.GetHashCode() : 0;
  }

  #endregion

  #region Visitor

  /// <summary>
  /// Turns a flat stream of matching codes into a tree of folder branches under the library base,
  /// adding it to the top-level items in batches.
  /// </summary>
  protected class Visitor : LibraryVisitor
  {
    protected readonly LibraryAspect<TLibrary, TFilters, TItem, TItemOut> m_model;

    protected readonly string m_term;

    /// <summary>
    /// Codes are held back until the bag has more than this many, so with 5 the sixth code triggers
    /// a flush.
    /// </summary>
    protected int m_bagSize = 5;

    protected readonly List<ICode> m_bag = new();

    public Visitor(
      LibraryAspect<TLibrary, TFilters, TItem, TItemOut> model,
      TFilters filter)
    {
      m_model = model;
      // A null search term makes this constructor throw.
      m_term  = filter.SearchTerm.ToLower().Trim();
    }

    /// <summary>
    /// Clears the visible items before the first match arrives, so the results replace the previous
    /// tree.
    /// </summary>
    public override void Begin() => m_model.InvokeEvent(() =>
    {
      m_model.m_items.Reset();
      m_model.OnLibraryExpanded();
    });

    /// <summary>
    /// Flushes whatever is left in the bag after the last code.
    /// </summary>
    public override void End() => m_model.InvokeEvent(() =>
    {
      if (m_bag.Count > 0)
        EmptyBag();
    });

    public override void Visit(ILibraryPath path)
    {
    }

    /// <summary>
    /// Codes that the filters reject are dropped here, before anything is queued.
    /// </summary>
    public override void Visit(ICode code)
    {
      if (!m_model.m_filters.Visits(code))
        return;

      m_model.InvokeEvent(() =>
      {
        // defer visiting, make a tree afterwards
        m_bag.Add(code);

        // The bag is only touched inside InvokeEvent, so the adds and the flushes run in the
        // context the aspect chooses.
        if (m_bag.Count > m_bagSize)
          EmptyBag();
      });
    }

    /// <summary>
    /// Builds the branches for the bagged codes, merges them into the items, and announces the
    /// expansion so the view can update.
    /// </summary>
    protected void EmptyBag()
    {
      var bagBranches = new List<IVisitBranchItem>();
      foreach (var code in m_bag)
        TryAddToTree(bagBranches, code);

      m_model.m_items.AddVisited(bagBranches.Cast<TItem>());
      m_bag.Clear();
      m_model.OnLibraryExpanded();
    }

    /// <summary>
    /// Places one code in the tree under its folder chain relative to the library base; a code
    /// whose Uri is a root is skipped.
    /// </summary>
    protected void TryAddToTree(IList<IVisitBranchItem> bagBranches, ICode code)
    {
      if (code.Uri.IsRootUri())
        return;

      var parent = code.Uri.GetParentUri();
      // Codes that sit directly in the base become top-level leaves with no branch.
      if (m_model.m_library!.Base.Equals(parent))
      {
        var item = m_model.CreateItem(code);
        bagBranches.Add(item);
        return;
      }

      // Counts the base's segments so that the segment right after the base names the top-level
      // folder. Example: a base with path /lib/ has segments "/" and "lib/", so up is 2; for
      // /lib/a/b/c.py segment 2 is "a/", which names the trunk /lib/a/.
      var up = m_model.m_library.Base.Segments.Length;

      if (code.Uri.Segments.Length > up)
      {
        var firstChildPath = new Uri(m_model.m_library.Base, code.Uri.Segments[up]);
        var trunk = ExpandToFirstBranch(bagBranches, firstChildPath);
        ExpandTo(trunk, code.Uri.GetParentUri(), out var branch);
        var item = m_model.CreateItem(code);
        branch.AddBranch(item);
      }
    }

    /// <summary>
    /// Reuses a trunk with this Uri from the current batch or from the existing items; otherwise it
    /// creates one and adds it to the batch.
    /// </summary>
    protected IVisitBranchItem ExpandToFirstBranch(
      IList<IVisitBranchItem> bagBranches,
      Uri uri)
    {
      foreach (var c in bagBranches.Concat(m_model.m_items))
      {
        if (c.TryGet(out var p) && p!.Uri == uri)
          return c;
      }

      var trunk = m_model.CreateItem(uri);
      bagBranches.Add(trunk);
      return trunk;
    }

    /// <summary>
    /// Returns the child branch whose path Uri equals path, creating and attaching one if none
    /// exists, so repeated codes share their folder items.
    /// </summary>
    protected IVisitBranchItem TryAddBranch(IVisitBranchItem parent, Uri path)
    {
      foreach (var c in parent.GetChildBranches())
      {
        if (c.TryGet(out var p) && p!.Uri == path)
          return c;
      }

      var item = m_model.CreateItem(path);
      parent.AddBranch(item);
      return item;
    }

    /// <summary>
    /// Adds one branch for each segment between the trunk's depth and the target's depth. Example:
    /// trunk /lib/a/ has 3 segments and a parent /lib/a/b/ has 4, so one branch, for "b/", is made
    /// or found.
    /// </summary>
    protected void ExpandTo(
      IVisitBranchItem trunk,
      Uri path,
      out IVisitBranchItem branch)
    {
      trunk.TryGet(out var p);

      var b = trunk;
      for (var i = p!.Uri.Segments.Length; i < path.Segments.Length; i++)
      {
        var subPath = new Uri(path.Segments[i], UriKind.Relative);
        b = TryAddBranch(b, subPath);
      }

      branch = b;
    }
  }

  #endregion

  #region Private Types

  /// <summary>
  /// Lets SetExpandStatesAsync remove a single child without making that operation part of the
  /// public item surface.
  /// </summary>
  protected interface ILibraryParentOnly
  {
    void DropChild(TItem item);
  }

  /// <summary>
  /// The operations the Visitor needs to find and grow branches while it builds search results.
  /// </summary>
  protected interface IVisitBranchItem
  {
    IEnumerable<IVisitBranchItem> GetChildBranches();
    bool TryGet(out ILibraryPath? path);
    void AddBranch(IVisitBranchItem branch);
    void AddLeaf(TItem leaf);
  }

  #endregion
}
