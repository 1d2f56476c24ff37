/*
 * Shows a code library as a tree that fills in as nodes open. Expanding or collapsing a node first
 * asks an IFastLibrary to expand or reduce that path on a background thread, with library change
 * events unsubscribed during the call. The abstract ExpandPathItemAsync then fills the node's
 * children, and any failure replaces the children with a message and raises ExpandError.
 * SetLibraryAsync swaps the library, expands its first path, refreshes and starts listening.
 * Library Changed events go through a 250 ms debouncer that refreshes on the UI thread. Nested
 * types supply the Uri-keyed tree items, an expand-state snapshot, and the cell and drawable that
 * paint an icon and a name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Linq.Expressions;

using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;

using ResG = Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Panels.Browsers
{
  internal abstract class BaseBrowserLibraryTray : BaseBrowserTreeTray, ICodeBrowser
  {
    /// <summary>
    /// Localized text placed as the only child of a path item whose expansion failed.
    /// </summary>
    protected static readonly string s_errorExpandingMsg = ResG.LocalizeString("Error Expanding", 691);

    /// <summary>
    /// Set only from the result of the refresh on first show, so a failed refresh is tried again
    /// the next time the tray is shown.
    /// </summary>
    protected bool m_hasBeenShown;

    protected ILibrary m_library;
    /// <summary>
    /// Exists only while a library is set (see OnLibrarySet); it merges bursts of library Changed
    /// events into one refresh.
    /// </summary>
    protected EventDebouncer m_debouncer;

    protected LibraryRootItem m_root;

    /// <summary>
    /// Replaced as a whole by UpdateFilters; being a set, it drops duplicate filters.
    /// </summary>
    protected ICollection<BrowserFilter> m_filters = new HashSet<BrowserFilter>();

    protected bool ShowExpanded { get; set; } = true;

    /// <summary>
    /// A null library matches the "is not" pattern, so with no library set the tray reports
    /// read-only, as it does for any library that is not a mutable storage-site library.
    /// </summary>
    public bool IsReadOnly => m_library is not IStorageSiteMutableLibrary msl || msl.IsReadOnly;

    public bool HasLibrary => m_library is not null;

    public bool HasSelectedPath
    {
      get
      {
        return TryGetSelectedPath(out ILibraryPath _);
      }
    }

    public bool HasSelectedCode
    {
      get
      {
        return TryGetSelectedCode(out ICode _);
      }
    }

    public bool TryGetLibrary(out ILibrary library)
    {
      return TryGetLibrary<ILibrary>(out library);
    }

    public bool TryGetLibrary<TLibrary>(out TLibrary library)
      where TLibrary : ILibrary
    {
      library = default!;

      // On failure the out value stays default, so callers must check the return value before
      // using it.
      if (HasLibrary && m_library is TLibrary cast_library)
      {
        library = cast_library;
        return true;
      }

      return false;
    }

    public bool TryGetSelectedPath(out ILibraryPath selected)
    {
      return TryGetSelectedPath<ILibraryPath>(out selected);
    }

    /// <summary>
    /// A selected script resolves to its parent path item, so folder-level actions still target the
    /// containing folder when a script row is selected. A selected message row gives false.
    /// </summary>
    public bool TryGetSelectedPath<TPath>(out TPath selected)
      where TPath : ILibraryPath
    {
      selected = default!;

      if (m_treeControl.SelectedItem is LibraryPathItem path_item
          && path_item.Path is TPath path)
      {
        selected = path;
        return true;
      }
      else if (m_treeControl.SelectedItem is LibraryScriptItem script_item
               && script_item.Parent is LibraryPathItem parent_item
               && parent_item.Path is TPath parent_path)
      {
        selected = parent_path;
        return true;
      }

      return false;
    }

    public bool TryGetSelectedCode(out ICode selected)
    {
      return TryGetSelectedCode<ICode>(out selected);
    }

    /// <summary>
    /// Only script rows carry code; a selected path row returns false.
    /// </summary>
    public bool TryGetSelectedCode<TCode>(out TCode selected)
      where TCode : ICode
    {
      selected = default!;

      if (m_treeControl.SelectedItem is LibraryScriptItem script_item
          && script_item.Code is TCode code)
      {
        selected = code;
        return true;
      }

      return false;
    }

    public event EventHandler<ExpandErrorArgs> ExpandError;

    /// <summary>
    /// Tree event handlers attached here are detached in Dispose.
    /// </summary>
    protected BaseBrowserLibraryTray(string header) :
      base(header)
    {
      m_treeControl.Expanded += OnItemExpanded;
      m_treeControl.Collapsed += OnItemCollapsed;
      m_treeControl.MouseUp += OnMouseUp;
    }

    protected override void ClearContents()
    {
      ClearTree();
    }

    /// <summary>
    /// Uses the filtered expansion only when the subclass supplies a filter. The item is reloaded
    /// whether or not expansion worked, so the tree shows either the new children or the error
    /// message.
    /// </summary>
    protected async void OnItemExpanded(object sender, TreeGridViewItemEventArgs e)
    {
      Result res;

      if (TryGetLibraryFilter(out var filter))
        res = await ExpandItemAsync(e.Item, filter);
      else
        res = await ExpandItemAsync(e.Item);

      m_treeControl.ReloadItem(e.Item);

      if (res.Success) return;

      OnTreeExpandError(this, new ExpandErrorArgs(res));
    }

    /// <summary>
    /// Collapse follows the same pattern as expansion: reduce, reload the row, then report any
    /// failure through ExpandError.
    /// </summary>
    protected async void OnItemCollapsed(object sender, TreeGridViewItemEventArgs e)
    {
      var res = await ReduceItemAsync(e.Item);

      m_treeControl.ReloadItem(e.Item);

      if (res.Success) return;

      OnTreeExpandError(this, new ExpandErrorArgs(res));
    }

    protected virtual void UpdateFilters(IEnumerable<BrowserFilter> filters)
    {
      m_filters = new HashSet<BrowserFilter>(filters);
    }
    protected virtual void OnItemContextMenu(BrowserTreeItem item)
    {
    }

    /// <summary>
    /// Paired with OnEndListenForChanges around each background expand or reduce, so Changed events
    /// raised during that work do not queue a debounced refresh. A null library is ignored.
    /// </summary>
    protected virtual void OnBeginListenForChanges(ILibrary library)
    {
      if (library is null)
        return;

      library.Changed += OnLibraryChanged;
    }
    protected virtual void OnEndListenForChanges(ILibrary library)
    {
      if (library is null)
        return;

      library.Changed -= OnLibraryChanged;
    }

    /// <summary>
    /// Style changes trigger a refresh only when there is a library to redraw.
    /// </summary>
    public override void UpdateStyle(RCE rce)
    {
      base.UpdateStyle(rce);

      if (m_library is null)
        return;

      RefreshAsync();
    }

    public override bool HasContent => m_library is not null && base.HasContent;

    /// <summary>
    /// Restores a snapshot depth-first. Each child recorded as expanded is expanded, and recursion
    /// continues into every child, recorded or not. ToArray fixes the child list before the awaited
    /// expansions begin. A null snapshot means there is nothing to restore, while a null item
    /// throws.
    /// </summary>
    protected async Task SetExpandStatesAsync(LibraryPathExpandStates states,
                                              ILibraryExpandable item)
    {
      if (states is null)
      {
        return;
      }

      if (item is null)
      {
        throw new ArgumentNullException(nameof(item));
      }

      foreach (var child in item.Expandables.ToArray())
      {
        if (states.TryGetValue(child, out bool expand))
        {
          if (expand)
          {
            await ExpandItemAsync(child);
          }
        }

        await SetExpandStatesAsync(states, child);
      }
    }

    /// <summary>
    /// Same walk as the unfiltered overload, but each recorded expansion is passed the filter.
    /// </summary>
    protected async Task SetExpandStatesAsync(LibraryPathExpandStates states,
                                      ILibraryExpandable item,
                                      ILibraryFilter filter)
    {
      if (states is null)
      {
        return;
      }

      if (item is null)
      {
        throw new ArgumentNullException(nameof(item));
      }

      foreach (var child in item.Expandables.ToArray())
      {
        if (states.TryGetValue(child, out bool expand))
        {
          if (expand)
          {
            await ExpandItemAsync(child, filter);
          }
        }

        await SetExpandStatesAsync(states, child, filter);
      }
    }

    /// <summary>
    /// Works in two stages: the library-level expand runs on a worker thread, then the subclass
    /// fills the tree item. A failure in either stage leaves the item holding only the error
    /// message.
    /// </summary>
    protected virtual async Task<Result> ExpandItemAsync(ITreeGridItem treeitem)
    {
      var res = Result.Ok;

      if (treeitem is LibraryPathItem path_item)
      {
        var lib = m_library;

        // Only an IFastLibrary whose path is not yet expanded is asked to expand; other libraries
        // go straight to the subclass fill.
        if (lib is IFastLibrary flib && !flib.IsExpanded(path_item.Path))
        {
          // The tray is disabled and in refresh mode while the worker runs, so the user cannot act
          // on a half-built tree.
          Enabled = false;
          BeginRefresh();

          await Task.Run(() =>
          {
            // res is assigned inside the lambda and read after the await, so a failure caught on
            // the worker reaches the code below.
            OnEndListenForChanges(m_library);

            try
            {
              flib.Expand(path_item.Path);
            }
            catch (Exception ex)
            {
              RhinoCode.Logger.Error(
                $"Error expanding path {path_item.Path} of library {flib} | {ex}");
              res = Result.Fail(ex.Message, ex);
            }

            // Listening resumes after the try/catch, so a failed expand still re-subscribes.
            OnBeginListenForChanges(m_library);
          });

          EndRefresh();
          Enabled = true;
        }

        // The subclass builds the children; success marks the item expanded, failure swaps its
        // children for the error message.
        if (res.Success)
        {
          BeginRefresh();
          res = await ExpandPathItemAsync(path_item);
          if (res.Success)
          {
            path_item.Expanded = true;
          }
          else
          {
            path_item.Reset(s_errorExpandingMsg);
          }
          EndRefresh();
        }
        else
        {
          path_item.Reset(s_errorExpandingMsg);
        }
      }
      else if (treeitem is LibraryUriItem fake)
        fake.Expanded = true;

      return res;
    }

    /// <summary>
    /// Unlike the unfiltered overload, an IFastLibrary is asked to expand with the filter even when
    /// the path is already expanded, so a changed filter is reapplied. If the library applied the
    /// filter, the subclass fills without it; otherwise the subclass receives the filter. For
    /// example, a library that is not an IFastLibrary leaves haveUsedFilter false and calls
    /// ExpandPathItemAsync(item, filter).
    /// </summary>
    protected virtual async Task<Result> ExpandItemAsync(
      ITreeGridItem treeitem,
      ILibraryFilter filter)
    {
      var res = Result.Ok;

      if (treeitem is LibraryPathItem path_item)
      {
        var haveUsedFilter = false;

        var lib = m_library;

        if (lib is IFastLibrary flib)
        {
          Enabled = false;
          BeginRefresh();

          await Task.Run(() =>
          {
            OnEndListenForChanges(m_library);

            try
            {
              flib.Expand(path_item.Path, filter);
              haveUsedFilter = true;
            }
            catch (Exception ex)
            {
              RhinoCode.Logger.Error(
                $"Error expanding path {path_item.Path} of library {flib} | {ex}");
              res = Result.Fail(ex.Message, ex);
            }

            OnBeginListenForChanges(m_library);
          });

          EndRefresh();
          Enabled = true;
        }

        if (res.Success)
        {
          BeginRefresh();

          if (haveUsedFilter)
          {
            res = await ExpandPathItemAsync(path_item);
          }
          else
          {
            res = await ExpandPathItemAsync(path_item, filter);
          }

          if (res.Success)
          {
            path_item.Expanded = true;
          }
          else
          {
            path_item.Reset(s_errorExpandingMsg);
          }

          EndRefresh();
        }
        else
        {
          path_item.Reset(s_errorExpandingMsg);
        }
      }
      else if (treeitem is LibraryUriItem fake)
        fake.Expanded = true;

      return res;
    }

    /// <summary>
    /// Children are first reset to the placeholder message, so a collapsed node keeps its expander.
    /// The library is asked to reduce only when it is an IFastLibrary and the path is currently
    /// expanded.
    /// </summary>
    protected virtual async Task<Result> ReduceItemAsync(ITreeGridItem treeitem)
    {
      var res = Result.Ok;

      if (treeitem is LibraryPathItem path_item)
      {
        path_item.Reset();

        var lib = m_library;

        if (lib is IFastLibrary flib && flib.IsExpanded(path_item.Path))
        {
          Enabled = false;
          BeginRefresh();

          await Task.Run(() =>
          {
            OnEndListenForChanges(m_library);

            try
            {
              flib.Reduce(path_item.Path);
            }
            catch (Exception ex)
            {
              RhinoCode.Logger.Error(
                $"Error reducing path {path_item.Path} of library {flib} | {ex}");
              res = Result.Fail(ex.Message, ex);
            }

            OnBeginListenForChanges(m_library);
          });

          EndRefresh();
          Enabled = true;
        }

        if (res.Success)
        {
          BeginRefresh();

          // path_item is typed LibraryPathItem, so this binds to the more specific overload below
          // (a subclass hook), not to this method again.
          res = await ReduceItemAsync(path_item);

          if (res.Success)
          {
            path_item.Expanded = false;
          }
          else
          {
            // On failure the placeholder is removed as well, leaving the node with no children.
            path_item.Children.Clear();
          }

          EndRefresh();
        }
        else
        {
          path_item.Children.Clear();
        }
      }
      else if (treeitem is LibraryUriItem fake)
        fake.Expanded = false;

      return res;
    }

    /// <summary>
    /// Hook for subclass cleanup after a collapse; by default it succeeds without doing anything.
    /// </summary>
    protected virtual Task<Result> ReduceItemAsync(LibraryPathItem item)
    {
      return Task.FromResult(Result.Ok);
    }

    protected virtual void OnTreeExpandError(object sender, ExpandErrorArgs e)
    {
      ExpandError?.Invoke(this, e);
    }

    /// <summary>
    /// Rebuilds the debouncer for the current library. With no library there is no debouncer, so
    /// OnLibraryChanged does nothing.
    /// </summary>
    protected virtual void OnLibrarySet()
    {
      m_debouncer?.Dispose();
      m_debouncer = null;

      if (m_library is not null)
      {
        m_debouncer
          = new(action: () =>
                {
                  // The timer fires off the UI thread, so the refresh is marshalled to the UI
                  // thread. Listening pauses during the refresh, and selection handling runs
                  // afterwards against the refreshed tree.
                  Application.Instance.AsyncInvoke(async () =>
                                                  {
                                                    OnEndListenForChanges(m_library);
                                                    await RefreshAsync();
                                                    OnBeginListenForChanges(m_library);
                                                    OnSelectionChanged();
                                                  });
                });
      }
    }

    protected virtual void OnLibraryChanged(ILibrary library)
    {
      // Each change restarts the debounce delay.
      m_debouncer?.OnOccured();
    }

    /// <summary>
    /// A null library throws, and passing the current instance is a no-op. The old library stops
    /// being listened to before the field is replaced.
    /// </summary>
    protected virtual async Task SetLibraryAsync(ILibrary library)
    {
      if (library is null)
      {
        throw new ArgumentNullException(nameof(library));
      }

      if (ReferenceEquals(m_library, library))
      {
        return;
      }

      if (m_library is not null)
      {
        OnEndListenForChanges(m_library);
      }

      m_library = library;

      // set root path to expanded state.
      var expanded = true;
      // The first path is treated as the root, so a library with no paths makes First throw.
      var rootPath = m_library.GetPaths().First();

      // The root is expanded on a worker thread, using the subclass filter when there is one. A
      // failure is logged and only skips the refresh; listening and the debouncer are still set
      // up.
      if (m_library is IFastLibrary fastLib && !fastLib.IsExpanded(rootPath))
      {
        try
        {
          if (TryGetLibraryFilter(out var filter))
          {
            await Task.Run(() => fastLib.Expand(rootPath, filter));
          }
          else
          {
            await Task.Run(() => fastLib.Expand(rootPath));
          }
        }
        catch (Exception ex)
        {
          RhinoCode.Logger.Error(
            $"Error expanding path {rootPath} of library {fastLib} | {ex}");
          expanded = false;
        }
      }

      if (expanded)
      {
        await RefreshAsync();
      }

      OnBeginListenForChanges(m_library);
      OnLibrarySet();
    }

    /// <summary>
    /// Detaches from the library, empties the tree and disposes the debouncer through OnLibrarySet.
    /// </summary>
    protected virtual void ResetLibrary()
    {
      if (m_library is not null)
      {
        OnEndListenForChanges(m_library);
      }

      m_library = null;
      ClearTree();
      OnLibrarySet();
    }

    protected abstract Task<Result> RefreshAsync();
    protected abstract Task<Result> ExpandPathItemAsync(LibraryPathItem item);
    protected abstract Task<Result> ExpandPathItemAsync(LibraryPathItem item,
                                                        ILibraryFilter filter);
    protected abstract bool TryGetLibraryFilter(out ILibraryFilter filter);

    /// <summary>
    /// A right-click selects the row under the pointer before the context-menu hook runs, so
    /// selection queries such as TryGetSelectedPath refer to the clicked row.
    /// </summary>
    void OnMouseUp(object sender, MouseEventArgs e)
    {
      base.OnMouseUp(e);

      if (e.Buttons.HasFlag(MouseButtons.Alternate))
      {
        if (m_treeControl.GetCellAt(e.Location)?.Item is BrowserTreeItem item)
        {
          m_treeControl.SelectedItem = item;
          OnItemContextMenu(item);
        }
      }
    }

    /// <summary>
    /// The first successful refresh on show marks the tray as shown; later shows skip the refresh.
    /// </summary>
    protected override async void OnShown(EventArgs e)
    {
      base.OnShown(e);

      if (m_hasBeenShown)
        return;

      var res = await RefreshAsync();

      m_hasBeenShown = res.Success;
    }

    /// <summary>
    /// Turns off the library's events and unsubscribes, disposes the debouncer and detaches the
    /// tree handlers, so no callbacks reach a disposed tray.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (m_library is not null)
        {
          m_library.Changed -= OnLibraryChanged;
          m_library.Events = false;
          m_library = null;
        }

        m_debouncer?.Dispose();
        m_debouncer = null;

        m_treeControl.Expanded -= OnItemExpanded;
        m_treeControl.Collapsed -= OnItemCollapsed;
        m_treeControl.MouseUp -= OnMouseUp;
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// A one-shot timer that runs the action once, delay milliseconds after the last OnOccured
    /// call. For example, with delay 250, calls at 0, 100 and 200 ms give a single run at about 450
    /// ms. The action runs on a timer thread, not the UI thread.
    /// </summary>
    protected class EventDebouncer : IDisposable
    {
      protected readonly Action m_action;
      protected readonly int m_delay;
      protected Timer m_timer;

      public EventDebouncer(Action action, int delay = 250)
      {
        m_action = action;
        m_delay = delay;

        m_timer = new Timer(m_delay) { AutoReset = false };
        m_timer.Elapsed += (s, e) => m_action.Invoke();
      }

      public void OnOccured()
      {
        m_timer.Stop();
        m_timer.Start();
      }

      protected virtual void Dispose(bool disposing)
      {
        if (disposing)
        {
          m_timer?.Dispose();
          m_timer = null;
        }
      }

      public void Dispose()
      {
        Dispose(true);
        GC.SuppressFinalize(this);
      }
    }

    /// <summary>
    /// The constructor replaces the black defaults with brushes built from the theme that is active
    /// at construction time.
    /// </summary>
    protected abstract class LibraryItemTheme
    {
      public readonly SolidBrush ActiveTextBrush = Brushes.Black;
      public readonly SolidBrush AccentActiveTextBrush = Brushes.Black;

      public LibraryItemTheme()
      {
        var active_theme = UI.ThemeRegistry.ActiveTheme;

        ActiveTextBrush = new SolidBrush(active_theme.ActiveTextColor);
        AccentActiveTextBrush = new SolidBrush(active_theme.AccentActiveTextColor);
      }
    }

    /// <summary>
    /// Paints one tree row. Each property setter invalidates the control so the row repaints; Item
    /// and IsSelected skip the repaint when their value is unchanged.
    /// </summary>
    protected abstract class LibraryItemDrawable<TItem, TItemTheme> :
#pragma warning disable CA1506
      Drawable where TItem : BrowserTreeItem
      where TItemTheme : LibraryItemTheme
    {
#pragma warning restore CA1506
      protected TItem m_item;
      protected TItemTheme m_theme;
      protected bool m_selected;

      public TItem Item
      {
        get { return m_item; }
        set
        {
          if (!ReferenceEquals(m_item, value))
          {
            m_item = value;
            OnItemSet();
            Invalidate();
          }
        }
      }

      public TItemTheme ItemTheme
      {
        get { return m_theme; }
        set
        {
          m_theme = value;
          Invalidate();
        }
      }

      public bool IsSelected
      {
        get { return m_selected; }
        set
        {
          if (m_selected != value)
          {
            m_selected = value;
            Invalidate();
          }
        }
      }

      protected virtual void OnItemSet()
      {
      }

      protected override void OnPaint(PaintEventArgs e)
      {
        DrawItem(e, Size);
      }

      /// <summary>
      /// Reads the icon from Values[0] and the name from Values[1], the layout every item type here
      /// uses.
      /// </summary>
      protected void DrawItem(PaintEventArgs e, Size maxSize)
      {
        var graphics = e.Graphics;
        var start_l = Theme.LayoutSpacing;

        if (start_l >= maxSize.Width)
          return;

        if (Item is BrowserTreeItem item)
        {
          DrawItem(e, maxSize, item.Values[0] as Image, item.Values[1] as string);
        }
      }

      /// <summary>
      /// Layout: a LayoutSpacing margin, then the icon centred vertically, another spacing, then
      /// the name centred and fitted to the remaining width. Drawing stops once the x position
      /// reaches the width. For example, with spacing 4, a 16 px icon and width 200, the text
      /// starts at x 24 and is fitted to 176 px; a 24 px row puts that icon's top at 4.
      /// </summary>
      protected void DrawItem(PaintEventArgs e, Size maxSize, Image image, string name)
      {
        var graphics = e.Graphics;
        var start_l = Theme.LayoutSpacing;

        if (start_l >= maxSize.Width)
          return;

        if (Item is null)
          return;

        if (image is not null)
        {
          var start_t = Convert.ToInt32((maxSize.Height - image.Height) / 2f);
          
          graphics.DrawImage(image, start_l, start_t);
          
          start_l += image.Width;
        }

        if (name is not null)
        {
          start_l += Theme.LayoutSpacing;

          if (start_l >= maxSize.Width)
            return;

          var font = SystemFonts.Default();
          var name_size = (Size)graphics.MeasureString(font, name);
          var start_t = Convert.ToInt32((maxSize.Height - name_size.Height) / 2f);
          var brush = IsSelected
                        ? ItemTheme.AccentActiveTextBrush
                        : ItemTheme.ActiveTextBrush;
          var text = name.FitText(font, maxSize.Width - start_l);

          graphics.DrawText(font, brush, start_l, start_t, text);
        }
      }
    }

    protected abstract class LibraryCell :
      CustomCell,
      INotifyPropertyChanged
    {
      public abstract LibraryItemTheme ItemTheme { get; set; }

      public event PropertyChangedEventHandler PropertyChanged;

      protected void OnPropertyChanged([CallerMemberName] string memberName = default)
      {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
      }
    }

    /// <summary>
    /// A theme of the wrong type passed to the ItemTheme setter is ignored and raises no change.
    /// Each created drawable is bound to the row's item, to this cell's ItemTheme (updated through
    /// PropertyChanged) and to the row's selection state.
    /// </summary>
    protected abstract class LibraryItemCell<TDrawable, TItem, TItemTheme> : LibraryCell
      where TDrawable : LibraryItemDrawable<TItem, TItemTheme>
      where TItem : BrowserTreeItem
      where TItemTheme : LibraryItemTheme
    {
#pragma warning restore CA1506

      protected TItemTheme m_theme;

      public override LibraryItemTheme ItemTheme
      {
        get { return m_theme; }
        set
        {
          if (value is TItemTheme item)
          {
            m_theme = item;
            OnPropertyChanged();
          }
        }
      }

      protected sealed override Control OnCreateCell(CellEventArgs args)
      {
        var drawable = CreateDrawable();

        BindDrawable(drawable, args);

        return drawable;
      }

      protected abstract TDrawable CreateDrawable();
      protected virtual void BindDrawable(TDrawable drawable, CellEventArgs args)
      {
        drawable.BindDataContext(c => c.Item, (TItem m) => m);
        drawable.Bind(c => c.ItemTheme, this, a => a.ItemTheme);
        drawable.Bind(c => c.IsSelected, args, a => a.IsSelected);
      }
    }

    /// <summary>
    /// Hashes entries by Uri, so a snapshot taken from one tree can be matched against items
    /// rebuilt with the same Uris.
    /// </summary>
    protected class LibraryPathExpandStates :
      ExpandStates<ILibraryExpandable>
    {
      private class LibraryPathComparer :
        ExpandStates<ILibraryExpandable>.ExpandableComparer
      {
        public override int GetHashCode(ILibraryExpandable obj)
        {
          return obj.Uri.GetHashCode();
        }
      }

      public LibraryPathExpandStates() : base(new LibraryPathComparer())
      {
      }
    }

    /// <summary>
    /// Children are either real items or a single MessageItem, used as the "Expanding" placeholder
    /// or as an error. IsEmpty is true while such a message is present. A node built unexpanded
    /// gets the placeholder, so it shows an expander before it is loaded.
    /// </summary>
    protected abstract class LibraryUriItem :
      BrowserTreeItem,
      ILibraryExpandable
    {
      public bool IsEmpty
      {
        get
        {
          return Children.OfType<MessageItem>().Any();
        }
      }

      public IEnumerable<ILibraryExpandable> Expandables
      {
        get
        {
          return Children.OfType<ILibraryExpandable>();
        }
      }

      public LibraryUriItem(Uri uri, bool expanded)
      {
        Uri = uri;
        Title = Uri.GetEndpointTitle();
        Expanded = expanded;

        if (!expanded)
        {
          Reset();
        }

        Values = [ null, Title ];
      }

      /// <summary>
      /// Records the Expanded flag of every descendant depth-first. A Uri already in the map is
      /// skipped along with its subtree, so duplicates keep the first state found.
      /// </summary>
      public LibraryPathExpandStates GetExpandStates()
      {
        var states = new LibraryPathExpandStates();

        GetStates(states, this);

        return states;
      }

      public bool IsSameExpandable(IExpandable<ILibraryExpandable> other)
      {
        return Equals(other as ILibraryExpandable);
      }

      public override void Reset()
      {
        Reset(ResG.LocalizeString("Expanding", 522));
      }

      /// <summary>
      /// After the base reset, adds exactly one message child holding the given text.
      /// </summary>
      public void Reset(string message)
      {
        base.Reset();

        Children.Add(new MessageItem(message));
      }

      /// <summary>
      /// Two expandables are equal when their Uris are equal; a null other is never equal.
      /// </summary>
      public virtual bool Equals(ILibraryExpandable other)
      {
        if (other is null)
          return false;

        return Uri.Equals(other.Uri);
      }

      protected virtual void GetStates(LibraryPathExpandStates states,
                                       ILibraryExpandable item)
      {
        foreach (var expandable in item.Expandables)
        {
          if (!states.ContainsKey(expandable))
          {
            states.Add(expandable, expandable.Expanded);

            GetStates(states, expandable);
          }
        }
      }

      /// <summary>
      /// Has an empty Uri and does not implement ILibraryExpandable, so it is left out of
      /// Expandables and of expand-state snapshots.
      /// </summary>
      private sealed class MessageItem :
        BrowserTreeItem
      {
        public MessageItem(string error)
        {
          Uri = StorageExtensions.EmptyUri;
          Values = new object[] { null, error };
        }
      }
    }

    protected abstract class LibraryPathItem :
      LibraryUriItem,
      ILibraryExpandable
    {
      public ILibraryPath Path { get; }

      public LibraryPathItem(ILibraryPath path, bool expanded) :
        base(path.Uri, expanded)
      {
        Path = path;
      }
    }

    protected abstract class LibraryPathItem<TPath> :
      LibraryPathItem
      where TPath : ILibraryPath
    {
      /// <summary>
      /// Narrows the stored path by casting, valid because the constructor accepts only a TPath.
      /// </summary>
      public new TPath Path => (TPath)base.Path;

      public LibraryPathItem(TPath path, bool expanded) :
        base(path, expanded)
      {
      }
    }

    protected abstract class LibraryRootItem :
      LibraryPathItem
    {
      /// <summary>
      /// The root is the library's first path and is built expanded, so it has no placeholder
      /// child.
      /// </summary>
      public LibraryRootItem(ILibrary library) : base(library.GetPaths().First(), true)
      {
      }
    }

    /// <summary>
    /// A leaf row for one code item. Its Values start with no icon; subclasses can supply one
    /// through GetScriptImage.
    /// </summary>
    protected abstract class LibraryScriptItem :
      BrowserTreeItem
    {
      public ICode Code { get; protected set; }

      public LibraryScriptItem(ICode code)
      {
        Code = code;
        Title = code.Title;
        Uri = code.Uri;
        Values = [ null, Title ];
      }

      protected virtual Image GetScriptImage()
      {
        return GetScriptImage(Code);
      }

      /// <summary>
      /// Looks for a theme icon matching the code item, falls back to the generic "files.any" icon,
      /// and returns null when neither exists.
      /// </summary>
      protected static Image GetScriptImage(ICode code)
      {
        if (UI.ThemeRegistry.ActiveTheme
                            .TryGetIcon(code,
                                        out Icon icon,
                                        UI.IconStyle.Default,
                                        UI.IconSize.Compact))
        {
          return icon;
        }
        
        if (UI.ThemeRegistry.ActiveTheme
                            .TryGetIcon("files.any",
                                        out icon,
                                        UI.IconStyle.Default,
                                        UI.IconSize.Compact))
        {
          return icon;
        }

        return null;
      }
    }

    protected abstract class LibraryScriptItem<TCode> :
      LibraryScriptItem
      where TCode : ICode
    {
      public new TCode Code => (TCode)base.Code;

      public LibraryScriptItem(TCode code) : base(code)
      {
      }
    }

    /// <summary>
    /// Uri is the identity used for equality and for hashing in expand-state snapshots.
    /// </summary>
    protected interface ILibraryExpandable :
      IExpandable<ILibraryExpandable>, ITreeGridItem
    {
      Uri Uri { get; }
    }
  }
}
