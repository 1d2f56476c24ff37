/*
 * Shows a code library as a tree in a browser panel. Setting a library expands its root path,
 * refreshes the tree and subscribes to the library's Changed event, and a debouncer turns bursts
 * of those events into a single refresh on the UI thread. Expanding or collapsing a node first
 * runs the library's own expand or reduce work on a background thread for fast libraries, then
 * calls subclass hooks that fill the node's children, and any failure is raised through
 * ExpandError. While the library is working, the panel stops listening for changes so its own work
 * does not trigger refreshes. Nested item types carry URIs so expand states can be matched across
 * refreshes, and the cell and drawable types paint each row's icon and title with the active
 * theme.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

using Eto.Drawing;
using Eto.Forms;

using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Editor;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Panels;
using RhinoCodeEditor.Editor.Panels.Browsers;

using RCE= RhinoCodeEditor.Editor.RCE;
using System.Linq.Expressions;

namespace RhinoCodeEditor.Components
{
    internal abstract class BaseBrowserPanelWithLibrary : BaseBrowserPanelWithTree, ICodeBrowser
    {
        #region• Static •

        /// <summary>
        /// Localized text placed in a node's placeholder row when expanding that node fails.
        /// </summary>
        protected static readonly string s_errorExpandingMsg = Localization.LocalizeString("Error Expanding", 691);

        #endregion

        #region• Overrides •

        protected override void ClearContents()
        {
            // Clearing contents only empties the tree; the library and its change subscription
            // stay in place.
            ClearTree();
        }
        protected virtual void UpdateFilters(IEnumerable<BrowserFilter> filters)
        {
            // The filters are copied into a new set, so duplicates collapse and later changes to
            // the caller's sequence do not reach the panel.
            m_filters = new HashSet<BrowserFilter>(filters);
        }
        public override void UpdateStyle(RCE rce)
        {
            base.UpdateStyle(rce);
            // With no library there is nothing to redraw, so only the base style update runs.
            if (m_library == null) return;

            // The refresh task is started but not awaited, so the style update returns before the
            // tree has reloaded.
            RefreshAsync();
        }

        /// <summary>
        /// A panel counts as having content only once a library is set, whatever the base tree
        /// reports.
        /// </summary>
        public override bool HasContent => m_library != null && base.HasContent;

        #endregion

        #region• Eventer •
        /// <summary>
        /// Collapses a burst of calls into one run of the action: each call restarts the countdown,
        /// and the action runs once the delay has passed with no further calls.
        /// </summary>
        protected class EventDebouncer : IDisposable
        {
            protected readonly Action m_action;
            protected readonly int m_delay;

            /// <summary>
            /// A non-repeating timer: it fires once per quiet period and is started again only by
            /// the next call.
            /// </summary>
            protected System.Timers.Timer m_timer;

            public EventDebouncer(Action action, int delay = 250)
            {
                m_action= action;
                m_delay = delay;
                
                m_timer = new System.Timers.Timer(m_delay)
                {
                    AutoReset = false
                };

                // Elapsed is raised on a thread-pool thread, so the action must marshal any UI
                // work itself, as the library refresh action does.
                m_timer.Elapsed += (s, e) => {
                    m_action.Invoke();
                };
            }

            //Called when the event occurs
            public void OnOccured()
            {
                //stop the timer
                m_timer.Stop();
                
                //start counting
                m_timer.Start();
            }

            #region• IDisposable •
            //The Dispose pattern:  https://docs.microsoft.com/en-us/dotnet/standard/garbage-collection/implementing-dispose#dispose-boolean-implementation

            public void Dispose()
            {
                // Frees the timer and skips finalization, following the standard dispose pattern.
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            protected virtual void Dispose(bool disposing)
            {
                // Only managed cleanup is needed, so a call coming from a finalizer does nothing.
                if (!disposing) return;

                m_timer?.Dispose();
                // Clearing the field lets repeated Dispose calls be harmless, because the
                // null-conditional call skips a timer that is already gone.
                m_timer = null;
            }
            #endregion
        }
        
        /// <summary>
        /// Recreated by OnLibrarySet for each non-null library and disposed when the library is
        /// reset or the panel is disposed.
        /// </summary>
        protected EventDebouncer m_debouncer;

        /// <summary>
        /// Set only after a first-show refresh succeeds, so a failed refresh is tried again the
        /// next time the panel is shown.
        /// </summary>
        protected bool m_hasBeenShown;
        /// <summary>
        /// This is an async void event handler, so the tree control does not wait for it; the node
        /// expands visually at once while its children load in the background.
        /// </summary>
        protected async void OnItemExpanded(object sender, TreeGridViewItemEventArgs e)
        {
            //Expand the item asynchronously
            Result res;
            // When the subclass supplies a filter, the filtered overload is used, so the library
            // and the child listing both apply it.
            if (TryGetLibraryFilter(out ILibraryFilter filter))
            {
                res = await ExpandItemAsync(e.Item, filter);
            }
            else
            {
                res = await ExpandItemAsync(e.Item);
            }

            //reload the item
            m_treeControl.ReloadItem(e.Item);

            if (!res.Success)
            {
                // A failed expansion has already put the error placeholder in the node; this also
                // tells subscribers of ExpandError.
                OnTreeExpandError(this, new ExpandErrorArgs(res));
            }
        }
        /// <summary>
        /// Runs without being awaited by the tree control; reloads the node once the reduce work
        /// finishes and reports a failure the same way expansion does.
        /// </summary>
        protected async void OnItemCollapsed(object sender, TreeGridViewItemEventArgs e)
        {
            var res = await ReduceItemAsync(e.Item);

            //reload the item
            m_treeControl.ReloadItem(e.Item);

            if (!res.Success)
            {
                OnTreeExpandError(this, new ExpandErrorArgs(res));
            }
        }

        #endregion

        #region• Virtuals •
        protected virtual void OnItemContextMenu(BrowserTreeItem item)
        { }
        /// <summary>
        /// Subclasses can override the listen hooks, but they must stay symmetric with
        /// OnEndListenForChanges, because the expand and reduce paths detach and reattach around
        /// library work.
        /// </summary>
        protected virtual void OnBeginListenForChanges(ILibrary library)
        {
            // A null library is ignored, so callers can pass the current library even when none is
            // set.
            if (library is null) return;
            library.Changed += OnLibraryChanged;
        }
        protected virtual void OnEndListenForChanges(ILibrary library)
        {
            if (library is null) return;
            library.Changed -= OnLibraryChanged;
        }

        /// <summary>
        /// Sets whether an item is expanded recursively.
        /// </summary>
        protected async Task SetExpandStatesAsync(LibraryPathExpandStates states, ILibraryExpandable item)
        {
            // Without saved states there is nothing to restore, so the walk is skipped.
            if (states == null) return;
            if (item == null) throw new ArgumentNullException(nameof(item));
            
            // Takes a snapshot of the children, because expanding a child replaces its children
            // collection while the loop is still running.
            foreach(var child in item.Expandables.ToArray())
            {
                // Nodes that have no recorded state, or that were collapsed, stay as they are, but
                // their descendants are still visited.
                if (states.TryGetValue(child, out bool expanded))
                {
                    //if the item was previously expanded, expand it again
                    if (expanded)
                    {
                        //rather wait for the item to expand
                        await ExpandItemAsync(child);
                    }
                }

                //check the children of this item
                await SetExpandStatesAsync(states, child);
            }
        }
        /// <summary>
        /// Same restore walk as the unfiltered overload, but each expansion goes through the
        /// filtered path, so restored nodes list only filtered content.
        /// </summary>
        protected async Task SetExpandStatesAsync(LibraryPathExpandStates states, ILibraryExpandable item, ILibraryFilter filter)
        {
            if (states == null) return;
            if (item == null) throw new ArgumentNullException(nameof(item));

            foreach (var child in item.Expandables.ToArray())
            {
                if (states.TryGetValue(child, out bool expanded))
                {
                    //if the item was previously expanded, expand it again
                    if (expanded)
                    {
                        //rather wait for the item to expand
                        await ExpandItemAsync(child, filter);
                    }
                }

                //check the children of this item
                await SetExpandStatesAsync(states, child, filter);
            }
        }
        
        /// <summary>
        /// For a path node, asks a fast library to expand the path if it has not done so yet, then
        /// lets the subclass fill the children; a URI node is only marked expanded. On failure the
        /// node keeps a single error placeholder row and the returned result carries the exception.
        /// </summary>
        protected virtual async Task<Result> ExpandItemAsync(ITreeGridItem treeitem)
        {
            var res = Result.Ok;

            if (treeitem is LibraryPathItem item)
            {
                // Libraries that are not fast, or paths that are already expanded, skip the
                // background step and go straight to filling the children.
                if (m_library is IFastLibrary fastLib && !fastLib.IsExpanded(item.Path))
                {
                    // The panel is disabled and put into refresh mode until the background
                    // expansion returns, so the user cannot start another expand or collapse
                    // meanwhile.
                    Enabled = false;
                    BeginRefresh();

                    // The expansion runs on a thread-pool thread; res is assigned inside the
                    // lambda and read only after the await.
                    await Task.Run(() =>
                    {
                        // Stops listening during the expansion, so the Changed events the library
                        // raises for its own work do not schedule a debounced refresh of the whole
                        // tree.
                        OnEndListenForChanges(m_library);
                        
                        try
                        {
                            // Exceptions are caught inside the lambda, so the listener is always
                            // reattached and the Enabled and refresh pair below is always
                            // restored.
                            fastLib.Expand(item.Path, CancellationToken.None);
                        }
                        catch (Exception ex)
                        {
			                RhinoCode.Logger.Error($"Error expanding path {item.Path} of library {fastLib} | {ex}");
                            res= Result.Fail(ex.Message, ex);
                        }

                        OnBeginListenForChanges(m_library);
                    });
                    
                    EndRefresh();
                    Enabled = true;
                }

                if (res.Success)
                {
                    BeginRefresh();
                    // ExpandPathItemAsync is the subclass hook that builds the node's children
                    // from the now-expanded path.
                    res = await ExpandPathItemAsync(item);
                    if (res.Success)
                    {
                        item.Expanded = true;
                    }
                    else
                    {
                        // Replaces the children with one row showing the localized error text
                        // instead of the loading placeholder.
                        item.Reset(s_errorExpandingMsg);
                    }

                    EndRefresh();
                }
                else
                {
                    item.Reset(s_errorExpandingMsg);
                }
            }
            else if (treeitem is LibraryUriItem itemparent)
            {
                // URI-only nodes have nothing to load, so the flag is set directly and the result
                // stays Ok.
                itemparent.Expanded = true;
            }

            return res;
        }
        /// <summary>
        /// Unlike the unfiltered overload, this does not check IsExpanded first, so a fast library
        /// re-expands the path with the filter every time, even if it was expanded before.
        /// </summary>
        protected virtual async Task<Result> ExpandItemAsync(ITreeGridItem treeitem, ILibraryFilter filter)
        {
            var res = Result.Ok;

            if (treeitem is LibraryPathItem item)
            {
                // Records whether the library already applied the filter, so the filter is not
                // applied a second time when the children are built.
                var haveUsedFilter= false;

                if (m_library is IFastLibrary fastLib)
                {
                    Enabled = false;
                    BeginRefresh();

                    await Task.Run(() =>
                    {
                        OnEndListenForChanges(m_library);

                        try
                        {
                            fastLib.Expand(item.Path, filter, CancellationToken.None);
                            haveUsedFilter = true;
                        }
                        catch (Exception ex)
                        {
			                RhinoCode.Logger.Error($"Error expanding path {item.Path} of library {fastLib} | {ex}");
                            res= Result.Fail(ex.Message, ex);
                        }

                        OnBeginListenForChanges(m_library);
                    });

                    EndRefresh();
                    Enabled = true;
                }

                if (res.Success)
                {
                    BeginRefresh();

                    // Fast libraries have already filtered during Expand, so the children are
                    // built unfiltered; other libraries pass the filter to the subclass instead.
                    if (haveUsedFilter)
                    {
                        res = await ExpandPathItemAsync(item);
                    }
                    else
                    {
                        res = await ExpandPathItemAsync(item, filter);
                    }
                    
                    if (res.Success)
                    {
                        item.Expanded = true;
                    }
                    else
                    {
                        item.Reset(s_errorExpandingMsg);
                    }

                    EndRefresh();
                }
                else
                {
                    item.Reset(s_errorExpandingMsg);
                }
            }
            else if (treeitem is LibraryUriItem itemparent)
            {
                itemparent.Expanded = true;
            }

            return res;
        }
        
        /// <summary>
        /// Collapses a path node: its children are first swapped for the loading placeholder, a
        /// fast library reduces the path in the background, and then the subclass hook for path
        /// items runs.
        /// </summary>
        protected virtual async Task<Result> ReduceItemAsync(ITreeGridItem treeitem)
        {
            var res = Result.Ok;
            if (treeitem is LibraryPathItem item)
            {
                // Resetting before the reduce means the node shows only the placeholder row even
                // if the library work fails later.
                item.Reset();
                // Only paths the fast library reports as expanded are reduced; others skip
                // straight to the subclass hook.
                if (m_library is IFastLibrary fastLib && fastLib.IsExpanded(item.Path))
                {
                    Enabled = false;
                    BeginRefresh();

                    await Task.Run(() =>
                    {
                        // Stops listening during the reduce for the same reason as in expansion:
                        // the library's own changes must not trigger a refresh.
                        OnEndListenForChanges(m_library);
                        
                        try
                        {
                            fastLib.Reduce(item.Path, CancellationToken.None);
                        }
                        catch (Exception ex)
                        {
			                RhinoCode.Logger.Error($"Error reducing path {item.Path} of library {fastLib} | {ex}");
                            res= Result.Fail(ex.Message, ex);
                        }

                        OnBeginListenForChanges(m_library);
                    });
                    
                    EndRefresh();
                    Enabled = true;
                }

                if (res.Success)
                {
                    BeginRefresh();
                    // The argument is typed LibraryPathItem, so this calls the overload that takes
                    // a path item, not this method again.
                    res = await ReduceItemAsync(item);
                    if (res.Success)
                    {
                        item.Expanded = false;
                    }
                    else
                    {
                        //clear the items
                        item.Children.Clear();
                    }

                    EndRefresh();
                }
                else
                {
                    //clear the items
                    item.Children.Clear();
                }
            }
            else if (treeitem is LibraryUriItem itemparent)
            {
                itemparent.Expanded = false;
            }

            return res;
        }
        /// <summary>
        /// Hook for subclasses that must release per-item data when a path node collapses; by
        /// default it succeeds without doing anything.
        /// </summary>
        protected virtual Task<Result> ReduceItemAsync(LibraryPathItem item)
        {
            return Task.FromResult(Result.Ok);
        }
        
        /// <summary>
        /// Called by both the expand and collapse handlers whenever a result is not successful.
        /// </summary>
        protected virtual void OnTreeExpandError(object sender, ExpandErrorArgs e)
        {
            //raise the ExpandError event
            ExpandError?.Invoke(this, e);
        }
        public event EventHandler<ExpandErrorArgs> ExpandError;
        #endregion

        #region• Abstracts •
        /// <summary>
        /// The library has been set or reset
        /// </summary>
        protected virtual void OnLibrarySet()
        {
            // The old debouncer is disposed first, so no timer from a previous library can fire a
            // refresh after the library changes.
            m_debouncer?.Dispose();
            m_debouncer = null;
            // After a reset the library is null and no debouncer is created, so later
            // OnLibraryChanged calls do nothing.
            if (m_library is not null)
            {
                //because changing starts/stops are fired in pairs
                //we want to use a debouncer to avoid double-refresh
                m_debouncer= new EventDebouncer(() => 
                {
                    // The timer fires off the UI thread, so the refresh is marshalled onto it;
                    // listening is paused during the refresh so changes made while refreshing do
                    // not queue another one.
                    Application.Instance.AsyncInvoke(async () => 
                    {
                        OnEndListenForChanges(m_library);
                        await RefreshAsync();
                        OnBeginListenForChanges(m_library);

                        // Raises a selection change after the refresh, because the tree items, and
                        // so the selected item, may have been replaced.
                        OnSelectionChanged();
                    });
                }, 250);
            }
        }
        protected virtual void OnLibraryChanged(ILibrary library)
        {
            // Each Changed event only restarts the debounce timer; the refresh itself comes later
            // from the timer.
            m_debouncer?.OnOccured();
        }
        /// <summary>
        /// Replaces the current library: detaches from the old one, expands the new root path when
        /// the library is fast, refreshes the tree, then subscribes to changes and rebuilds the
        /// debouncer. Setting the same instance again does nothing.
        /// </summary>
        protected virtual async Task SetLibraryAsync(ILibrary library)
        {
            if (library is null) throw new ArgumentNullException(nameof(library));

            // Compares by reference, so setting the current library again does not refresh or
            // subscribe a second time.
            if (m_library == library) return;

            if (m_library != null)
            {
                OnEndListenForChanges(m_library);
            }

            m_library = library;
            // Stays true for libraries that are not fast, so they are refreshed without any root
            // expansion.
            var expanded = true;

            //expand the root path, but only for fast libraries
            //because apparently, this can be horribly slow
            //which we need to avoid within the constructor
            var rootPath = m_library.GetPaths().First();
            if (m_library is IFastLibrary fastLib && !fastLib.IsExpanded(rootPath))
            {
                try
                {
                    if (TryGetLibraryFilter(out ILibraryFilter filter))
                    {
                        // The filter is applied from the root down, matching what filtered node
                        // expansion does later.
                        await fastLib.Expand(rootPath, filter, CancellationToken.None);
                    }
                    else
                    {
                        await fastLib.Expand(rootPath, CancellationToken.None);
                    }
                }
                catch (Exception ex)
                {
                    Rhino.Runtime.Code.RhinoCode.Logger.Error($"Error expanding path {rootPath} of library {fastLib} | {ex}");
                    // A failed root expansion is logged and the refresh is skipped, but the
                    // library is still kept, listened to and given a debouncer.
                    expanded = false;
                }
            }

            if (expanded)
            {
                //refresh the tree
                await RefreshAsync();
            }

            // Subscribing happens only after the initial refresh, so changes raised during root
            // expansion do not schedule a second refresh.
            OnBeginListenForChanges(m_library);
            OnLibrarySet();
        }
        /// <summary>
        /// Drops the current library: unsubscribes, clears the tree, and through OnLibrarySet
        /// disposes the debouncer without creating a new one.
        /// </summary>
        protected virtual void ResetLibrary()
        {
            if (m_library != null)
            {
                OnEndListenForChanges(m_library);
            }
            m_library = null;

            ClearTree();
            OnLibrarySet();
        }
        /// <summary>
        /// A right click selects the row under the pointer before the context menu hook runs, so
        /// handlers can read the selection through TryGetSelectedPath or TryGetSelectedCode.
        /// </summary>
        protected void OnMouseUp(object sender, MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!e.Buttons.HasFlag(MouseButtons.Alternate)) return;

            // Clicks on empty space or on rows that are not browser tree items do nothing.
            if (m_treeControl.GetCellAt(e.Location)?.Item
                is BrowserTreeItem item)
            {
                m_treeControl.SelectedItem = item;
                OnItemContextMenu(item);
            }
        }
        /// <summary>
        /// Refreshes the tree on every show until one refresh succeeds; after that, showing the
        /// panel again does not reload.
        /// </summary>
        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (m_hasBeenShown) return;

            var res = await RefreshAsync();
            m_hasBeenShown = res.Success;
        }

        //IDisposable
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_library != null)
                {
                    // Unsubscribes directly and turns off the library's Events flag before
                    // releasing the reference.
                    m_library.Changed -= OnLibraryChanged;
                    m_library.Events = false;
                    m_library = null;
                }

                // Disposing the debouncer stops any pending refresh timer.
                m_debouncer?.Dispose();
                m_debouncer = null;

                //unhook events
                m_treeControl.Expanded -= OnItemExpanded;
                // These handlers mirror the subscriptions made in the constructor; removing them
                // keeps the tree control from calling into the disposed panel.
                m_treeControl.Collapsed -= OnItemCollapsed;
                m_treeControl.MouseUp -= OnMouseUp;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Refreshes the tree asynchronously
        /// </summary>
        protected abstract Task<Result> RefreshAsync();
        /// <summary>
        /// Subclass hook that builds a path node's children after the library has expanded it; a
        /// failed result makes the caller show the error placeholder.
        /// </summary>
        protected abstract Task<Result> ExpandPathItemAsync(LibraryPathItem item);
        /// <summary>
        /// Filtered variant, used only when the library did not already apply the filter during its
        /// own expansion.
        /// </summary>
        protected abstract Task<Result> ExpandPathItemAsync(LibraryPathItem item, ILibraryFilter filter);

        /// <summary>
        /// Returning false makes expansion use the unfiltered paths.
        /// </summary>
        protected abstract bool TryGetLibraryFilter(out ILibraryFilter filter);
        #endregion

        #region• ICodeBrowser •

        public bool IsReadOnly
        {
            get
            {
                // Only libraries that implement IStorageSiteMutableLibrary can be writable; any
                // other library, or no library at all, reports read-only.
                if(m_library is IStorageSiteMutableLibrary x) return x.IsReadOnly;
                return true;
            }
        }
        public bool HasLibrary => m_library is not null;

        public bool HasSelectedPath
        {
            get
            {
                return TryGetSelectedPath(out _);
            }
        }
        public bool HasSelectedCode
        {
            get
            {
                return TryGetSelectedCode(out _);
            }
        }

        public bool TryGetLibrary(out ILibrary library)
        {
            return TryGetLibrary<ILibrary>(out library);
        }
        public bool TryGetLibrary<TLibrary>(out TLibrary library) where TLibrary : ILibrary
        {
            // The out value is the type's default whenever false is returned, for example when a
            // library is set but is not of the requested type.
            library = default(TLibrary);
            if (this.HasLibrary)
            {
                if (m_library is TLibrary x)
                {
                    library = x;
                    return true;
                }
            }
            return false;
        }

        public bool TryGetSelectedPath(out ILibraryPath selected)
        {
            return TryGetSelectedPath<ILibraryPath>(out selected);
        }
        public bool TryGetSelectedPath<TPath>(out TPath selected) where TPath : ILibraryPath
        {
            selected = default(TPath);

            // A selected folder node yields its own path.
            if (m_treeControl.SelectedItem is LibraryPathItem x 
                && x.Path is TPath y) 
            {
                selected = y;
                return true;
            }
            // A selected script yields the path of its parent folder, so actions on a path also
            // work when a script is selected.
            if(m_treeControl.SelectedItem is LibraryScriptItem script
                && script.Parent is LibraryPathItem path
                && path.Path is TPath z)
            {
                selected = z;
                return true;
            }
            return false;
        }
        public bool TryGetSelectedCode(out ICode selected)
        {
            return TryGetSelectedCode<ICode>(out selected);
        }
        public bool TryGetSelectedCode<TCode>(out TCode selected) where TCode : ICode
        {
            selected = default(TCode);

            // Only script rows carry code; selecting a folder or a message row returns false.
            if (m_treeControl.SelectedItem is LibraryScriptItem x 
                && x.Code is TCode y) 
            { 
                selected= y;
                return true;
            }
            return false;
        }
        #endregion

        protected bool ShowExpanded { get; set; }= true;
        /// <summary>
        /// Replaced as a whole by UpdateFilters; a hash set so each filter is held once.
        /// </summary>
        protected ICollection<BrowserFilter> m_filters= new HashSet<BrowserFilter>();
        
        protected ILibrary m_library;
        protected LibraryRootItem m_root;

        /// <summary>
        /// Hooks tree events for the panel's lifetime; Dispose removes the same three handlers.
        /// </summary>
        protected BaseBrowserPanelWithLibrary()
        {
            //hook events
            m_treeControl.Expanded += OnItemExpanded;
            m_treeControl.Collapsed += OnItemCollapsed;
            m_treeControl.MouseUp += OnMouseUp;

        }

        #region• LibraryCell •
        protected abstract class LibraryItemTheme
        {
            //fonts & brushes
            public readonly Font Font;

            /// <summary>
            /// These black defaults are overwritten in the constructor with the active theme's
            /// colors.
            /// </summary>
            public readonly SolidBrush ActiveTextBrush = Brushes.Black;
            public readonly SolidBrush AccentActiveTextBrush = Brushes.Black;

            /// <summary>
            /// Reads the active theme once at construction, so a theme change needs a new theme
            /// object assigned to the cells.
            /// </summary>
            public LibraryItemTheme()
            {
                var theme = RhinoCodeEditor.UI.ThemeRegistry.ActiveTheme;
                ActiveTextBrush = new SolidBrush(theme.ActiveTextColor);
                AccentActiveTextBrush = new SolidBrush(theme.AccentActiveTextColor);

                Font = theme.FontPrimary;
            }
        }
        protected abstract class LibraryItemDrawable<TItem, TItemTheme> : Eto.Forms.Drawable
            where TItem : BrowserTreeItem
            where TItemTheme : LibraryItemTheme
        {
            protected TItem m_item;
            protected TItemTheme m_theme;

            protected bool m_selected;

            /// <summary>
            /// Setting a different item runs the OnItemSet hook and repaints; assigning the same
            /// item again does neither.
            /// </summary>
            public TItem Item
            {
                get { return m_item; }
                set
                {
                    if (m_item != value)
                    {
                        m_item = value;
                        OnItemSet();
                        this.Invalidate();
                    }
                }
            }
            public TItemTheme ItemTheme
            {
                get { return m_theme; }
                // Always repaints, even when the same theme object is assigned again.
                set
                {
                    m_theme = value;
                    this.Invalidate();
                }
            }
            public bool IsSelected
            {
                get { return m_selected; }
                set
                {
                    if (m_selected != value)
                    {
                        m_selected= value;
                        this.Invalidate();
                    }
                }
            }

            protected virtual void OnItemSet() { }

            protected override void OnPaint(PaintEventArgs e)
            {
                DrawItem(e, this.Size);
            }
            /// <summary>
            /// Reads the row's Values array, which item types fill as the image in slot 0 and the
            /// name in slot 1; a missing or wrong-typed slot becomes null and is not drawn.
            /// </summary>
            protected void DrawItem(PaintEventArgs e, Size maxSize)
            {
                int offset_x = UI.Theme.LayoutSpacing;
                
                // Too narrow even for the left padding, so nothing is drawn.
                if (offset_x >= maxSize.Width) return;

                //get the item
                var item = (BrowserTreeItem)Item;
                if (item is not null)
                {
                    DrawItem(e, maxSize,
                        item.Values[0] as Image,
                        item.Values[1] as string);
                }
            }
            /// <summary>
            /// Lays out left to right: padding, then the image centred vertically, then another
            /// padding and the title. Whenever the running x offset reaches the width, drawing
            /// stops.
            /// </summary>
            protected void DrawItem(PaintEventArgs e, Size maxSize, Image image, string name)
            {
                var g = e.Graphics;
                
                int offset_x = UI.Theme.LayoutSpacing;

                if (offset_x >= maxSize.Width) return;

                if (Item is not null)
                {
                    //draw the image, if it exists
                    if (image != null)
                    {
                        //in order to pad the layout,
                        //we need to use it twice
                        int offset_y = Convert.ToInt32((maxSize.Height - image.Height) / 2f);
                        g.DrawImage(image, offset_x, offset_y);
                        offset_x += image.Width;
                    }

                    //draw the name
                    if (name != null)
                    {
                        //in order to pad the layout,
                        //we need to use it twice
                        offset_x += UI.Theme.LayoutSpacing;

                        // If the image plus padding already fills the width, the title is not
                        // drawn.
                        if (offset_x >= maxSize.Width) return;

                        Font f = m_theme.Font;

                        var measure = (Size)g.MeasureString(f, name);
                        int offset_y = Convert.ToInt32((maxSize.Height - measure.Height) / 2f);

                        // Selected rows use the accent text color so the title stands out against
                        // the selection highlight.
                        var brush= IsSelected ? ItemTheme.AccentActiveTextBrush : ItemTheme.ActiveTextBrush;

                        // Trims the title to the width left after the image and padding, ending it
                        // with "..." when it does not fit.
                        var text= UI.Extensions.FitText(name, f, maxSize.Width - offset_x, 3, "...");
                        g.DrawText(f, brush, 
                            offset_x, offset_y, text);
                    }
                }
            }
        }
        protected abstract class LibraryCell : CustomCell, INotifyPropertyChanged
        {
            public abstract LibraryItemTheme ItemTheme { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([CallerMemberName] string memberName= null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
            }
        }
        protected abstract class LibraryItemCell<TDrawable, TItem, TItemTheme> : LibraryCell
            where TDrawable : LibraryItemDrawable<TItem, TItemTheme>
            where TItem : BrowserTreeItem
            where TItemTheme : LibraryItemTheme
        {
            protected TItemTheme m_theme;
            /// <summary>
            /// Values that are not of the cell's theme type, including null, are ignored, and no
            /// change is raised for them.
            /// </summary>
            public override LibraryItemTheme ItemTheme
            {
                get { return m_theme; }
                set
                {
                    if(value is TItemTheme x)
                    {
                        m_theme = x;
                        // Raising PropertyChanged pushes the new theme through the binding to
                        // every drawable this cell created.
                        OnPropertyChanged(nameof(ItemTheme));
                    }
                }
            }

            protected abstract TDrawable CreateDrawable();
            /// <summary>
            /// Sealed, so every cell gets a subclass-made drawable that is always bound before it
            /// is returned.
            /// </summary>
            protected sealed override Control OnCreateCell(CellEventArgs args)
            {
                var drawable= CreateDrawable();
                BindDrawable(drawable, args);
                return drawable;
            }

            /// <summary>
            /// Binds Item to the row's data context, ItemTheme to this cell's property, and
            /// IsSelected to the cell arguments, so a drawable repaints when any of the three
            /// changes.
            /// </summary>
            protected virtual void BindDrawable(TDrawable drawable, CellEventArgs args)
            {
                //bind the drawable data
                drawable.BindDataContext(
                    c => c.Item, 
                    (TItem m) => m);
                
                //bind the drawable theme
                drawable.Bind(
                    c => c.ItemTheme,
                    this,
                    m => m.ItemTheme);


                //bind the selection
                drawable.Bind(
                    c => c.IsSelected,
                    args,
                    a => a.IsSelected);
            }
        }
        #endregion

        #region• BaseItems •
        /// <summary>
        /// Stores expanded flags keyed by tree nodes, with hashing done by each node's URI, so
        /// states recorded from an old tree can be looked up with the nodes of a rebuilt tree.
        /// </summary>
        protected class LibraryPathExpandStates : ExpandStates<ILibraryExpandable>
        {
            private class LibraryPathComparer : ExpandableComparer
            {
                public override int GetHashCode(ILibraryExpandable obj)
                {
                    return obj.Uri.GetHashCode();
                }
            }
            public LibraryPathExpandStates()
                : base(new LibraryPathComparer())
            {
            }
        }

        /// <summary>
        /// A tree node that can be expanded and is identified by a URI, which expand states and
        /// equality both use.
        /// </summary>
        protected interface ILibraryExpandable : IExpandable<ILibraryExpandable>, ITreeGridItem
        {
            Uri Uri { get; }
        }
        protected abstract class LibraryUriItem : 
            BrowserTreeItem, 
            ILibraryExpandable
        {
            /// <summary>
            /// True while the only children are placeholder message rows, which are the loading or
            /// error rows.
            /// </summary>
            public bool IsEmpty => Children.OfType<MessageItem>().Any();
            public IEnumerable<ILibraryExpandable> Expandables => Children.OfType<ILibraryExpandable>();

            /// <summary>
            /// A node created collapsed gets a single loading placeholder child, which lets the
            /// tree show it as expandable before its real children load.
            /// </summary>
            public LibraryUriItem(Uri uri, bool expanded)
            {
                Uri = uri;
                Title = Uri.GetEndpointTitle();

                Expanded = expanded;
                if (!expanded)
                {
                    Reset();
                }

                // Slot 0 is the image, left null here; slot 1 is the title that DrawItem paints.
                Values = new object[] { null, Title };
            }
            private sealed class MessageItem : BrowserTreeItem
            {
                public MessageItem(string error)
                {
                    // Message rows take the empty URI and hold only text, so they never count as
                    // expandables.
                    Uri = StorageExtensions.EmptyUri;
                    Values = new object[] { null, error };
                }
            }
            
            /// <summary>
            /// Captures the expanded flag of every nested expandable node, for use with
            /// SetExpandStatesAsync after a refresh.
            /// </summary>
            public LibraryPathExpandStates GetExpandStates()
            {
                var states = new LibraryPathExpandStates();

                GetStates(states, this);
                return states;
            }
            public bool IsSameExpandable(IExpandable<ILibraryExpandable> other)
            {
                // A node of any other type becomes null here and compares as not equal.
                return this.Equals(other as ILibraryExpandable);
            }

            public override void Reset()
            {
                Reset(Localization.LocalizeString("Expanding", 522));
            }
            /// <summary>
            /// Replaces all children with one message row, used both for the loading placeholder
            /// and for the expand error text.
            /// </summary>
            public void Reset(string message)
            {
                base.Reset();
                this.Children.Add(new MessageItem(message));
            }

            public virtual bool Equals(ILibraryExpandable other)
            {
                if (other == null) return false;

                // Nodes are equal when their URIs are equal, whatever their concrete types.
                return this.Uri.Equals(other.Uri);
            }

            protected virtual void GetStates(LibraryPathExpandStates states, ILibraryExpandable item)
            {
                foreach (var child in item.Expandables)
                {
                    // Nodes already recorded are skipped, so a node reached twice is stored once
                    // and its subtree is not walked again.
                    if (!states.ContainsKey(child))
                    {
                        states.Add(child, child.Expanded);
                    
                        //recursively get the states
                        GetStates(states, child);
                    }
                }
            }
        }

        protected abstract class LibraryPathItem :
            LibraryUriItem, 
            ILibraryExpandable
        {
            public ILibraryPath Path { get; }

            public LibraryPathItem(ILibraryPath path, bool expanded) 
                : base(path.Uri, expanded)
            {
                // The URI comes from the path through the base constructor, so two items for the
                // same path compare equal.
                Path = path;
            }
        }
        protected abstract class LibraryPathItem<TPath> :
            LibraryPathItem
            where TPath : ILibraryPath
        {
            /// <summary>
            /// Casts the stored path; it cannot fail because the only constructor accepts a TPath.
            /// </summary>
            public new TPath Path => (TPath)base.Path;

            public LibraryPathItem(TPath path, bool expanded)
                :base(path, expanded)
            {

            }
        }
        protected abstract class LibraryRootItem :
            LibraryPathItem
        {
            /// <summary>
            /// The root node takes the library's first path and starts expanded, so it gets no
            /// placeholder row; it throws if the library has no paths.
            /// </summary>
            public LibraryRootItem(ILibrary library) 
                : base(library.GetPaths().First(), true)
            {
            }
        }

        protected abstract class LibraryScriptItem : BrowserTreeItem
        {
            public ICode Code { get; protected set; }

            /// <summary>
            /// Takes title and URI from the code, and the URI gives the row its identity; the image
            /// slot starts empty.
            /// </summary>
            public LibraryScriptItem(ICode code)
            {
                Code = code;

                Title = code.Title;
                Uri = code.Uri;
                Values = new object[] { null, Title };
            }

            protected virtual Image GetScriptImage()
            {
                return GetScriptImage(Code);
            }
            /// <summary>
            /// Returns the theme icon for the code, falls back to the generic any-file icon, and
            /// returns null when neither exists, in which case DrawItem draws no image.
            /// </summary>
            protected static Image GetScriptImage(ICode code)
            {
                if(UI.ThemeRegistry.ActiveTheme.TryGetIcon(
                    code, 
                    out Icon icon,
                    UI.IconStyle.Default, 
                    UI.IconSize.Compact))
                {
                    return icon;
                }
                
                if (UI.ThemeRegistry.ActiveTheme.TryGetIcon(
                    "files.any",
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
            /// <summary>
            /// Casts the stored code; it cannot fail because the only constructor accepts a TCode.
            /// </summary>
            public new TCode Code => (TCode)base.Code;

            public LibraryScriptItem(TCode code) 
                : base(code)
            {
            }
        }
        #endregion
    }
}
