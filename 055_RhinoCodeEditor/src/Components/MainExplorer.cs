/*
 * Shows a library tree bound to an IMainExplorer view model, with a header of command buttons, a
 * tip card and a search box. The constructor binds every control to the data context, so the view
 * model supplies titles, commands, visibility and the tree's data store. When the data context
 * changes, the panel unhooks the previous view model's tree collection event and hooks the new
 * one, tracking it in m_cachedvm. Tree events for expand, collapse, selection, double click and
 * right click go to the view model or its items. The search box and tree are placed in the
 * container only while the view model reports HasLibrary.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using System;
using Binding = Eto.Forms.Binding;
namespace RhinoCodeEditor.Components
{
  public class MainExplorer : EditorBrowserPanel<IMainExplorer, IExplorerItem>
  {
    protected readonly SiteItemCell m_dataCell;

    protected readonly SearchBoxTray m_searchTextTray;

    /// <summary>
    /// The view model whose Tree.CollectionChanged is currently subscribed. It is kept so the
    /// handler can be removed from that same instance after DataContext has already moved on.
    /// </summary>
    protected IMainExplorer m_cachedvm;

    public MainExplorer()
    {
      // Created once here and reused every time SwapContents rebuilds the layout.
      m_searchTextTray = new SearchBoxTray(100)
      {
        BorderBottom = 1,
        PaddingBottom = 1,
      };

      var boardCard = new ControlBoardTipDot();
      boardCard.HeaderBinding.BindDataContext<IMainExplorer>(m => m.Title);
      boardCard.MessageBinding.BindDataContext<IMainExplorer>(m => m.CardMessage);
      boardCard.CommandsBinding.BindDataContext<IMainExplorer>(m => m.CardCommands);
      boardCard.LearnMoreUriBinding.BindDataContext<IMainExplorer>(m => m.CardUri);
      boardCard.CardBinding.BindDataContext<IMainExplorer>(m => m.Card);
      // Card visibility follows this panel's ShowTipDots, which the last constructor line two-way
      // binds to the view model's ShowPanelTipDots.
      boardCard.VisibleBinding.Bind(this, c => c.ShowTipDots);
      boardCard.ThemeBinding.Bind(this, t => t.Theme);

      var errorButton = new PushButton();
      errorButton.CommandBinding.BindDataContext<IMainExplorer>(m => m.OpenErrorsCommand);
      errorButton.VisibleBinding.BindDataContext<IMainExplorer>(m => m.HasErrors);
      errorButton.ThemeBinding.Bind(this, t => t.Theme);

      // Tray items are added in this order: errors, separator, filter, separator, add, clear,
      // change directory.
      this.m_header.RightTray.AddToTray(errorButton, fit: false);
      var dividingError = this.m_header.RightTray.AddSeparatorToTray(true);
      dividingError.ThemeBinding.Bind(this, t => t.Theme);
      // The separator shares HasErrors with the error button, so it hides together with the
      // button.
      dividingError.VisibleBinding.BindDataContext<IMainExplorer>(m => m.HasErrors);

      var filterButton = new ToggleButton();
      filterButton.CommandBinding.BindDataContext<IMainExplorer>(m => m.FilterCommand);
      filterButton.ThemeBinding.Bind(this, t => t.Theme);
      this.m_header.RightTray.AddToTray(filterButton, fit: false);
      this.m_header.RightTray.AddSeparatorToTray(true).ThemeBinding.Bind(this, t => t.Theme);

      var addCodeButton = new PushButton();
      addCodeButton.CommandBinding.BindDataContext<IMainExplorer>(m => m.AddCodeCommand);
      addCodeButton.ThemeBinding.Bind(this, t => t.Theme);
      this.m_header.RightTray.AddToTray(addCodeButton, fit: false);

      var clearDirectoryButton = new PushButton();
      clearDirectoryButton.CommandBinding.BindDataContext<IMainExplorer>(m => m.ClearDirectoryCommand);
      clearDirectoryButton.ThemeBinding.Bind(this, t => t.Theme);
      this.m_header.RightTray.AddToTray(clearDirectoryButton, fit: false);

      var changeDirectoryButton = new PushButton();
      changeDirectoryButton.CommandBinding.BindDataContext<IMainExplorer>(m => m.ChangeDirectoryCommand);
      changeDirectoryButton.ThemeBinding.Bind(this, t => t.Theme);
      this.m_header.RightTray.AddToTray(changeDirectoryButton, fit: false);

      this.m_header.MessagesBinding.BindDataContext<IMainExplorer>(m => m.LibraryMessages);
      this.m_header.LeftTray.AddToTray(boardCard, fit: false);

      // Two-way, so typing updates FiltersAspect.SearchTerm and changes the view model makes to
      // the term appear in the box.
      this.m_searchTextTray.SearchBox.TextBinding.BindDataContext<IMainExplorer>(m => m.FiltersAspect.SearchTerm, DualBindingMode.TwoWay);
      this.m_searchTextTray.SearchBox.PlaceholderTextBinding.BindDataContext<IMainExplorer>(m => m.SearchPlaceholder);
      this.m_searchTextTray.SearchBox.EnabledBinding.BindDataContext<IMainExplorer>(m => m.HasLibrary);
      this.m_searchTextTray.ClearCommandBinding.BindDataContext<IMainExplorer>(m => m.ClearSearchCommand);
      this.m_searchTextTray.ThemeBinding.Bind(this, t => t.Theme);

      m_dataCell = new SiteItemCell(m_tree);
      this.m_tree.Columns.Add(m_dataCell.CreateColumn());
      m_tree.Expanded += OnTreeExpanded;
      m_tree.Collapsed += OnTreeReduced;
      m_tree.MouseDoubleClick += OnTreeMouseDouble;
      m_tree.SelectionChanged += OnTreeSelection;
      m_tree.DataStoreBinding.BindDataContext<IMainExplorer>(m => m.Tree);
      // Delegate bindings copy the view model's rename and remove commands into the cell, one way,
      // each time the data context supplies them.
      this.BindDataContext(
        Binding.Delegate<MainExplorer, IOneCommand<Window, ILibraryItem>>(null, (p, c) => p.m_dataCell.RenameOneCommand = c),
        Binding.Property<IMainExplorer, IOneCommand<Window, ILibraryItem>>(m => m.RenameOneCommand),
        DualBindingMode.OneWay, null, null);
      this.BindDataContext(
        Binding.Delegate<MainExplorer, IOneCommand<Window, ILibraryItem>>(null, (p, c) => p.m_dataCell.RemoveOneCommand = c),
        Binding.Property<IMainExplorer, IOneCommand<Window, ILibraryItem>>(m => m.RemoveOneCommand),
        DualBindingMode.OneWay, null, null);
      // The two false arguments are defaults, so with no view model SwapContents(false) empties
      // the container.
      this.BindDataContext(
        Binding.Delegate<MainExplorer, bool>(null, (p, v) => p.SwapContents(v)),
        Binding.Property<IMainExplorer, bool>(m => m.HasLibrary),
        DualBindingMode.OneWay, false, false);
      TitleBinding.BindDataContext<IMainExplorer>(m => m.Title);
      ShowTipDotsBinding.BindDataContext<IMainExplorer>(m => m.ShowPanelTipDots, DualBindingMode.TwoWay);
    }

    public void FocusSearchBox()
    {
      this.m_searchTextTray.SearchBox.Focus();
    }

    /// <summary>
    /// A different instance, or a context that is not an IMainExplorer, drops the old view model
    /// before base processing, so its tree stops raising events into this panel.
    /// </summary>
    protected override void OnDataContextChanged(EventArgs e)
    {
      if (!ReferenceEquals(this.DataContext as IMainExplorer, this.m_cachedvm)) this.DropVM();
      base.OnDataContextChanged(e);
      if (this.DataContext is IMainExplorer vm)
      {
        // The same instance is already subscribed, and subscribing again would run the handler
        // twice per change.
        if (ReferenceEquals(vm, this.m_cachedvm)) return;
        this.DropVM();
        this.CacheVM(vm);
        this.m_boardCard.DataContext = vm.Card;
        return;
      }
      // A context that is not an IMainExplorer clears the card and leaves nothing cached.
      this.m_boardCard.DataContext = null;
      this.DropVM();
    }

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      // The cell is given the theme explicitly each time the panel's theme changes.
      this.m_dataCell.Theme = this.Theme;
    }

    /// <summary>
    /// Dragging is decided by the view model; with no model it returns false and data stays null.
    /// </summary>
    protected override bool TryGetDrag(IExplorerItem item, out DataObject data)
    {
      data = null;
      var explorer = this.GetModel();
      if (explorer is null) return false;
      return explorer.TryGetDrag(item, out data);
    }

    protected override void OnTreeMouseDown(object sender, MouseEventArgs e)
    {
      base.OnTreeMouseDown(sender, e);
      // If TryGrab claims the press, no context menu is shown.
      if (this.TryGrab(e)) return;
      if (this.GetModel() is IMainExplorer explorer)
      {
        if (e.Buttons.HasFlag(MouseButtons.Alternate))
        {
          // The location is mapped to screen and back through the tree, so GetCellAt receives tree
          // coordinates.
          var point = this.m_tree.PointFromScreen(this.m_tree.PointToScreen(e.Location));
          if (this.m_tree.GetCellAt(point) is TreeGridCell gridCell && gridCell.Item is ITreeGridItem item)
          {
            // The clicked row is selected before the menu opens, which also raises
            // SelectionChanged.
            this.m_tree.SelectedItem = item;
            if (item is IExplorerItem explorerItem && explorer.TryGetMenu(explorerItem, out IGroupMenu menu))
            {
              var contextMenu = new EditorMenu();
              contextMenu.DataStoreBinding.Bind(
                menu,
                g => g.Menus);
              contextMenu.ThemeBinding.Bind(
                this,
                m => m.Theme);
              contextMenu.Show(this.FindParent<Window>());
            }
            // Any hit on a cell ends here, even when the view model offers no menu for it.
            return;
          }
        }
      }
    }

    protected virtual async void OnTreeMouseDouble(object sender, MouseEventArgs e)
    {
      try
      {
        // Exceptions from the command are logged here, because they cannot escape an async void
        // handler safely.
        await (this.DataContext as IMainExplorer)?.OpenSelectedCommand?.Execute();
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error when opening explorer tree item | {ex}");
      }
    }

    protected virtual async void OnTreeSelection(object sender, EventArgs e)
    {
      // The view model's selection is synced only when WaitMaybeDragAsync returns true. UnSelect
      // clears the old flags, then each selected row that is an IExplorerItem is marked again.
      if (await this.WaitMaybeDragAsync())
      {
        var explorer = this.GetModel();
        if (explorer != null)
        {
          explorer.UnSelect();
          foreach (var grid in this.m_tree.SelectedItems)
          {
            if (grid is IExplorerItem item) item.IsSelected = true;
          }

          if (this.m_canPreview)
            explorer.TryPreviewSelected();
        }
      }
      // Reset on every call, so a suppressed preview affects only one selection change.
      this.m_canPreview = true;
    }

    protected virtual async void OnTreeExpanded(object sender, TreeGridViewItemEventArgs e)
    {
      try
      {
        // Only expandable items are asked to expand.
        if (e.Item is IExplorerItem item && item.IsExpandable)
        {
          await item.TryExpand();
        }
      }
      catch (Exception ex) { RhinoCode.Logger.Error($"Error expanding explorer tree item  | {ex}"); }
    }

    protected virtual async void OnTreeReduced(object sender, TreeGridViewItemEventArgs e)
    {
      try
      {
        // Collapse is forwarded only for items that report Expanded, which avoids reducing an item
        // twice.
        if (e.Item is IExplorerItem item && item.Expanded)
        {
          await item.TryReduce();
        }
      }
      catch (Exception ex) { RhinoCode.Logger.Error($"Error reducing explorer tree item  | {ex}"); }
    }

    /// <summary>
    /// Builds a new layout on each call. The search row keeps its natural height and the tree row
    /// takes the rest; without a library the container is left empty.
    /// </summary>
    protected void SwapContents(bool hasLibrary)
    {
      if (hasLibrary)
      {
        this.m_container.Content = new TableLayout
        {
          Rows =
          {
            new TableRow  { Cells = { this.m_searchTextTray }, ScaleHeight = false },
            new TableRow { Cells = { this.m_tree }, ScaleHeight = true },
          }
        };
      }
      else
      {
        this.m_container.Content = null;
      }
    }

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      // The model is opened once the panel is shown, and only if one is set.
      this.GetModel()?.Open();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        this.m_tree.SelectionChanged -= this.OnTreeSelection;
        this.m_tree.MouseDoubleClick -= this.OnTreeMouseDouble;
        this.m_tree.Expanded -= OnTreeExpanded;
        this.m_tree.Collapsed -= OnTreeReduced;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Callers must DropVM first; otherwise the earlier subscription is no longer tracked and
    /// cannot be removed.
    /// </summary>
    private void CacheVM(IMainExplorer vm)
    {
      this.m_cachedvm = vm;
      this.m_cachedvm.Tree.CollectionChanged += OnModelDataExpanded;
    }

    /// <summary>
    /// Does nothing when no view model is cached. Clearing DataStore keeps the previous tree from
    /// staying on screen.
    /// </summary>
    private void DropVM()
    {
      if (this.m_cachedvm != null)
      {
        this.m_cachedvm.Tree.CollectionChanged -= OnModelDataExpanded;
        this.m_cachedvm = null;
        this.m_tree.DataStore = null;
      }
    }
  }
}
