/*
 * Hosts the projects browser panel: header trays of buttons and marker dots, a search box and a
 * one-column tree, all bound to an IMainProjects view model set as the DataContext. The view
 * model's item commands and icon flag are bound onto this panel's properties, and ItemCell binds
 * those onto every row drawable. When the DataContext changes, the panel swaps its cached view
 * model and moves its CollectionChanged subscription to the new model's tree. The view model's
 * HasLibrary value decides, through SwapContents, whether the search box and tree are shown at
 * all. Tree events become view-model calls for selection, expansion, opening, drag data and
 * context menus.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using System;
using System.Text;
using Binding = Eto.Forms.Binding;

namespace RhinoCodeEditor.Components
{
  #region Panel

  public partial class MainProjects : EditorBrowserPanel<IMainProjects, IProjectItem>
  {
    #region Input

    /// <summary>
    /// The single cell used for the tree's column; it receives the theme and tip card from this
    /// panel.
    /// </summary>
    protected readonly ItemCell m_dataCell;

    protected readonly SearchBoxTray m_searchTextTray;

    /// <summary>
    /// The view model currently subscribed to. It is kept so the subscription can be removed after
    /// the DataContext has already moved on to another value.
    /// </summary>
    protected IMainProjects m_cachedvm;

    /// <summary>
    /// Set through the bindings to the view model made in the constructor; ItemCell reads them
    /// through the public properties.
    /// </summary>
    protected IOneCommand<Window, IProjectItem> m_modifyOneCmd;

    protected IOneCommand<IProjectItem> m_browseOneCmd;

    protected IOneCommand<IProjectItem> m_revealOneCmd;

    protected IOneCommand<IProjectItem> m_removeOneCmd;

    /// <summary>
    /// Mirrors the view model's RenderIcons; ItemCell forwards it to each drawable's RenderIcon.
    /// </summary>
    protected bool m_renderIcons;

    #endregion

    #region Commands

    /// <summary>
    /// Command to modify a project item.
    /// </summary>
    public BindableBinding<MainProjects, IOneCommand<Window, IProjectItem>> ModifyOneCommandBinding => new BindableBinding<MainProjects, IOneCommand<Window, IProjectItem>>(this, Binding.Property<IOneCommand<Window, IProjectItem>>(nameof(ModifyOneCommand)));

    public IOneCommand<Window, IProjectItem> ModifyOneCommand
    {
      get => m_modifyOneCmd;
      set
      {
        // Same-instance assignments are ignored, so bindings that push an unchanged command raise
        // no PropertyChanged.
        if (m_modifyOneCmd == value)
        {
          return;
        }

        m_modifyOneCmd = value;
        OnPropertyChanged(nameof(ModifyOneCommand));
      }
    }

    /// <summary>
    /// Command to browse a project item.
    /// </summary>
    public BindableBinding<MainProjects, IOneCommand<IProjectItem>> BrowseOneCommandBinding => new BindableBinding<MainProjects, IOneCommand<IProjectItem>>(this, Binding.Property<IOneCommand<IProjectItem>>(nameof(BrowseOneCommand)));

    public IOneCommand<IProjectItem> BrowseOneCommand
    {
      get => m_browseOneCmd;
      set
      {
        if (m_browseOneCmd == value)
        {
          return;
        }

        m_browseOneCmd = value;
        OnPropertyChanged(nameof(BrowseOneCommand));
      }
    }

    /// <summary>
    /// Command to reveal where a project item is on disk.
    /// </summary>
    public BindableBinding<MainProjects, IOneCommand<IProjectItem>> RevealOneCommandBinding => new BindableBinding<MainProjects, IOneCommand<IProjectItem>>(this, Binding.Property<IOneCommand<IProjectItem>>(nameof(RevealOneCommand)));

    public IOneCommand<IProjectItem> RevealOneCommand
    {
      get => m_revealOneCmd;
      set
      {
        if (m_revealOneCmd == value)
        {
          return;
        }

        m_revealOneCmd = value;
        OnPropertyChanged(nameof(RevealOneCommand));
      }
    }

    /// <summary>
    /// Command to remove a project item.
    /// </summary>
    public BindableBinding<MainProjects, IOneCommand<IProjectItem>> RemoveOneCommandBinding => new BindableBinding<MainProjects, IOneCommand<IProjectItem>>(this, Binding.Property<IOneCommand<IProjectItem>>(nameof(RemoveOneCommand)));

    public IOneCommand<IProjectItem> RemoveOneCommand
    {
      get => m_removeOneCmd;
      set
      {
        if (m_removeOneCmd == value)
        {
          return;
        }

        m_removeOneCmd = value;
        OnPropertyChanged(nameof(RemoveOneCommand));
      }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Whether to show or hide item icons.
    /// </summary>
    public BindableBinding<MainProjects, bool> RenderIconsBinding => new BindableBinding<MainProjects, bool>(this, Binding.Property<bool>(nameof(RenderIcons)));

    public bool RenderIcons
    {
      get => m_renderIcons;
      set
      {
        if (m_renderIcons != value)
        {
          m_renderIcons = value;
          OnPropertyChanged(nameof(RenderIcons));
        }
      }
    }

    #endregion

    public MainProjects() : base()
    {
      // The one-unit bottom border and padding separate the search tray from the tree placed below
      // it by SwapContents.
      m_searchTextTray = new SearchBoxTray
      {
        BorderBottom = 1,
        PaddingBottom = 1
      };

      var storeMarkerDot = new MarkerDot();

      // The marker's IsModified is bound to the status check, so it is true only while the
      // project differs from its storage.
      storeMarkerDot
        .IsModifiedBinding
        .Convert<StorageStatus>(null, s => StorageStatus.Stored == s)
        .BindDataContext<IMainProjects>(m => m.StoredStatus, DualBindingMode.OneWay);
      storeMarkerDot
        .ThemeBinding
        .Bind<MainProjects>(this, t => t.Theme, DualBindingMode.OneWay);

      // Shows the view model's card: header, message, commands and learn-more link. Its visibility
      // follows ShowTipDots, which is bound two-way to the view model at the end of the
      // constructor.
      var controlTips = new ControlBoardTipDot();

      controlTips
        .HeaderBinding
        .BindDataContext<IMainProjects>(m => m.Title, DualBindingMode.OneWay);
      controlTips
        .MessageBinding
        .BindDataContext<IMainProjects>(m => m.CardMessage, DualBindingMode.OneWay);
      controlTips
        .CommandsBinding
        .BindDataContext<IMainProjects>(m => m.CardCommands, DualBindingMode.OneWay);
      controlTips
        .LearnMoreUriBinding
        .BindDataContext<IMainProjects>(m => m.CardUri, DualBindingMode.OneWay);
      controlTips
        .CardBinding
        .BindDataContext<IMainProjects>(m => m.Card, DualBindingMode.OneWay);
      controlTips
        .VisibleBinding
        .Bind<MainProjects>(this, c => c.ShowTipDots, DualBindingMode.OneWay);
      controlTips
        .ThemeBinding
        .Bind<MainProjects>(this, t => t.Theme, DualBindingMode.OneWay);

      // Right-tray items are added in this order: errors button, separator, icons toggle,
      // separator, then the add, edit and save buttons.
      var revealErrorsPush = new PushButton(true);

      revealErrorsPush
        .CommandBinding
        .BindDataContext<IMainProjects>(m => m.OpenErrorsCommand, DualBindingMode.OneWay);
      revealErrorsPush
        .VisibleBinding
        .BindDataContext<IMainProjects>(m => m.HasErrors, DualBindingMode.OneWay);
      revealErrorsPush
    .ThemeBinding
        .Bind<MainProjects>(this, t => t.Theme, DualBindingMode.OneWay);

      m_header
        .RightTray
        .AddToTray(revealErrorsPush);

      var errorSeparator = m_header
        .RightTray
        .AddSeparatorToTray();

      errorSeparator
        .ThemeBinding
        .Bind<MainProjects>(this, t => t.Theme, DualBindingMode.OneWay);
      // The separator shares the errors button's HasErrors visibility, so no lone separator
      // remains when there are no errors.
      errorSeparator
        .VisibleBinding
        .BindDataContext<IMainProjects>(m => m.HasErrors, DualBindingMode.OneWay);

      var toggleIconsPush = new ToggleButton(true);

      toggleIconsPush
        .CommandBinding
        .BindDataContext<IMainProjects>(m => m.ToggleRenderIconsCommand, DualBindingMode.OneWay);
      toggleIconsPush
        .ThemeBinding
        .Bind<MainProjects>(this, t => t.Theme, DualBindingMode.OneWay);

      m_header
        .RightTray
        .AddToTray(toggleIconsPush);

      var iconsSeparator = m_header
        .RightTray
        .AddSeparatorToTray();

      iconsSeparator
        .ThemeBinding
        .Bind<MainProjects>(this, t => t.Theme, DualBindingMode.OneWay);

      var newPush = new PushButton(true);

      newPush
        .CommandBinding
        .BindDataContext<IMainProjects>(m => m.AddCodeCommand, DualBindingMode.OneWay);
      newPush
        .ThemeBinding
        .Bind<MainProjects>(this, t => t.Theme, DualBindingMode.OneWay);

      m_header
        .RightTray
        .AddToTray(newPush);

      var renamePush = new PushButton(true);

      renamePush
        .CommandBinding
        .BindDataContext<IMainProjects>(m => m.EditCommand, DualBindingMode.OneWay);
      renamePush
        .ThemeBinding
        .Bind<MainProjects>(this, t => t.Theme, DualBindingMode.OneWay);

      m_header
        .RightTray
        .AddToTray(renamePush);

      var savePush = new PushButton(true);

      savePush
        .CommandBinding
        .BindDataContext<IMainProjects>(m => m.SaveCommand, DualBindingMode.OneWay);
      savePush
        .ThemeBinding
        .Bind<MainProjects>(this, t => t.Theme, DualBindingMode.OneWay);

      m_header
        .RightTray
        .AddToTray(savePush);

      m_header
        .MessagesBinding
        .BindDataContext<IMainProjects>(m => m.LibraryMessages, DualBindingMode.OneWay);

      m_header
        .LeftTray
        .AddToTray(storeMarkerDot);
      m_header
        .LeftTray
        .AddToTray(controlTips);

      // Two-way: typing updates the view model's search term, and a change made in the view model
      // replaces the box text. The box is disabled while no library is loaded.
      m_searchTextTray
        .SearchBox
        .TextBinding
        .BindDataContext<IMainProjects>(m => m.FiltersAspect.SearchTerm, DualBindingMode.TwoWay);
      m_searchTextTray
        .SearchBox
        .PlaceholderTextBinding
        .BindDataContext<IMainProjects>(m => m.SearchPlaceholder, DualBindingMode.OneWay);
      m_searchTextTray
        .SearchBox
        .EnabledBinding
        .BindDataContext<IMainProjects>(m => m.HasLibrary, DualBindingMode.OneWay);
      m_searchTextTray
        .ClearCommandBinding
        .BindDataContext<IMainProjects>(m => m.ClearSearchCommand, DualBindingMode.OneWay);
      m_searchTextTray
        .ThemeBinding
        .Bind<MainProjects>(this, t => t.Theme, DualBindingMode.OneWay);

      // The cell's column is the only column this constructor adds to the tree.
      m_dataCell = new ItemCell(this);

      m_tree
        .Columns
        .Add(m_dataCell.CreateColumn());

      // These four handlers are removed again in Dispose.
      m_tree.Expanded += OnTreeExpanded;
      m_tree.Collapsed += OnTreeReduced;
      m_tree.MouseDoubleClick += OnTreeMouseDouble;
      m_tree.SelectionChanged += OnTreeSelection;
      m_tree
        .EnabledBinding
        .Inverse()
        .BindDataContext<IMainProjects>(m => m.Enabled, DualBindingMode.OneWay);
      m_tree
        .DataStoreBinding
        .BindDataContext<IMainProjects>(m => m.Tree, DualBindingMode.OneWay);

      // A delegate binding with no getter: every HasLibrary value from the view model calls
      // SwapContents, so the content is rebuilt on each change.
      var hasLibraryBinding = Binding
        .Delegate<MainProjects, bool>
        (
          null,
          (p, v) => p.SwapContents(v)
        );

      this.BindDataContext(hasLibraryBinding, Binding.Property<IMainProjects, bool>(m => m.HasLibrary), DualBindingMode.OneWay);

      // These push the view model's commands and flag onto this panel's properties, from where
      // ItemCell binds them to each drawable. Without them the rows have no commands to offer as
      // buttons.
      ModifyOneCommandBinding.BindDataContext<IMainProjects>(m => m.ModifyOneCommand, DualBindingMode.OneWay);
      BrowseOneCommandBinding.BindDataContext<IMainProjects>(m => m.BrowseOneCommand, DualBindingMode.OneWay);
      RevealOneCommandBinding.BindDataContext<IMainProjects>(m => m.RevealOneCommand, DualBindingMode.OneWay);
      RemoveOneCommandBinding.BindDataContext<IMainProjects>(m => m.RemoveOneCommand, DualBindingMode.OneWay);

      RenderIconsBinding.BindDataContext<IMainProjects>(m => m.RenderIcons, DualBindingMode.OneWay);

      TitleBinding.BindDataContext<IMainProjects>(m => m.Title, DualBindingMode.OneWay);
      // Two-way, so a change to ShowTipDots on the panel is written back to the view model's
      // ShowPanelTipDots.
      ShowTipDotsBinding.BindDataContext<IMainProjects>(m => m.ShowPanelTipDots, DualBindingMode.TwoWay);
    }

    public void FocusSearchBox()
    {
      m_searchTextTray.SearchBox.Focus();
    }

    #region Events

    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);

      if (DataContext is IMainProjects vm)
      {
        // Returning early for the same instance avoids subscribing to its tree a second time.
        if (ReferenceEquals(vm, m_cachedvm))
        {
          return;
        }

        // Dropping before caching removes the previous model's CollectionChanged handler, so only
        // one model is subscribed at a time.
        DropVM();

        CacheVM(vm);

        m_boardCard.DataContext = vm.Card;
        // Rows get the panel's tip card so ItemDrawable can show message tips over item icons.
        m_dataCell.Card = m_tipCardVM;

        return;
      }

      // Any DataContext that is not IMainProjects, including null, detaches both cards and drops
      // the cached model.
      m_dataCell.Card = null;
      m_boardCard.DataContext = null;
      DropVM();
    }

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();

      // Pushes the panel theme to the cell on every theme change.
      m_dataCell.Theme = Theme;
    }

    /// <summary>
    /// Drag data comes from the view model; without one, the method returns false and data stays
    /// null.
    /// </summary>
    protected override bool TryGetDrag(IProjectItem item, out DataObject data)
    {
      data = default;

      var proj = GetModel();

      if (proj is null)
      {
        return false;
      }

      return proj.TryGetDrag(item, out data);
    }

    protected override void OnTreeMouseDown(object sender, MouseEventArgs e)
    {
      base.OnTreeMouseDown(sender, e);

      // When the base grab handling takes the press, no context menu is shown.
      if (TryGrab(e))
      {
        return;
      }

      var vm = GetModel();

      if (vm is not null)
      {
        // An alternate-button press first selects the row under the pointer, so the menu from
        // TryGetMenu matches the visible selection; the menu is then shown over the parent window.
        if (e.Buttons.HasFlag(MouseButtons.Alternate))
        {
          var p = m_tree.PointFromScreen(m_tree.PointToScreen(e.Location));

          var c = m_tree
            .GetCellAt(p);

          if (c?.Item is ITreeGridItem item)
          {
            m_tree.SelectedItem = item;

            if (item is IProjectItem pi && vm.TryGetMenu(pi, out var group))
            {
              // Menu entries come from the group's Menus and follow the panel's theme.
              var menu = new EditorMenu();
              menu
                .DataStoreBinding
                .Bind(group, g => g.Menus, DualBindingMode.OneWay);
              menu
                .ThemeBinding
                .Bind<MainProjects>(this, m => m.Theme, DualBindingMode.OneWay);

              menu.Show(FindParent<Window>());
            }
          }
        }
      }
    }

    /// <summary>
    /// This is an async void event handler, so the try block keeps exceptions from escaping it;
    /// they are logged instead. The expand and reduce handlers follow the same pattern.
    /// </summary>
    protected virtual async void OnTreeMouseDouble(object sender, MouseEventArgs e)
    {
      try
      {
        await (DataContext as IProjectsAspect)?.OpenSelectedCommand?.Execute();
      }
      catch (Exception er)
      {
        RhinoCode.Logger.Error($"Error when opening project tree item | {er}");
      }
    }

    protected virtual async void OnTreeExpanded(object sender, TreeGridViewItemEventArgs e)
    {
      try
      {
        // Only items that are project items and report themselves as expandable are expanded.
        if (e.Item is IProjectItem item and IExpandable { IsExpandable: true })
        {
          await item.TryExpand();
        }
      }
      catch (Exception er)
      {
        RhinoCode.Logger.Error($"Error expanding project tree item  | {er}");
      }
    }

    protected virtual async void OnTreeReduced(object sender, TreeGridViewItemEventArgs e)
    {
      try
      {
        // Collapsing an item that the model does not consider expanded does nothing.
        if ((e.Item is IProjectItem item) && item.Expanded)
        {
          await item.TryReduce();
        }
      }
      catch (Exception er)
      {
        RhinoCode.Logger.Error($"Error reducing project tree item  | {er}");
      }
    }

    protected virtual async void OnTreeSelection(object sender, EventArgs e)
    {
      // Proceeds only when WaitMaybeDragAsync returns true. The model's selection is cleared and
      // then rebuilt from every selected tree row, so a multi-selection in the tree is mirrored
      // into IsSelected flags.
      if (await WaitMaybeDragAsync())
      {
        var vm = GetModel();

        if (vm is not null)
        {
          vm.UnSelect();
          foreach (var item in m_tree.SelectedItems)
          {
            if (item is IProjectItem i)
            {
              i.IsSelected = true;
            }
          }

          if (m_canPreview)
          {
            vm.TryPreviewSelected();
          }
        }
      }

      // Set after every selection event, whether or not that event was processed, so any later
      // selection that passes the drag check also previews.
      m_canPreview = true;
    }

    #endregion

    #region Functions

    /// <summary>
    /// Show or hide the search and toolbox based on if we have a project.
    /// </summary>
    protected void SwapContents(bool hasProject)
    {
      if (hasProject)
      {
        // The search tray keeps its natural height and the tree takes all the remaining height.
        var layout = new TableLayout
        {
          Rows =
          {
            new TableRow(m_searchTextTray)
            {
              ScaleHeight = false
            },
            new TableRow(m_tree)
            {
              ScaleHeight = true
            }
          }
        };
        m_container.Content = layout;
      }
      else
      {
        // Without a project the container is emptied, hiding both the search box and the tree.
        m_container.Content = null;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Unhooks the four tree handlers added in the constructor.
        m_tree.SelectionChanged -= OnTreeSelection;
        m_tree.MouseDoubleClick -= OnTreeMouseDouble;

        m_tree.Expanded -= OnTreeExpanded;
        m_tree.Collapsed -= OnTreeReduced;
      }

      base.Dispose(disposing);
    }

    private void CacheVM(IMainProjects vm)
    {
      m_cachedvm = vm;
      // DropVM must run before the cached model is replaced, or this handler stays attached to the
      // old model's tree.
      m_cachedvm.Tree.CollectionChanged += OnModelDataExpanded;
    }

    private void DropVM()
    {
      if (m_cachedvm is not null)
      {
        m_cachedvm.Tree.CollectionChanged -= OnModelDataExpanded;
        // Clears the tree's data store only if it still shows the dropped model's tree, leaving a
        // store set elsewhere untouched.
        if (ReferenceEquals(m_tree.DataStore, m_cachedvm.Tree))
          m_tree.DataStore = default;
        m_cachedvm = null;
      }
    }

    #endregion
  }

  #endregion
}
