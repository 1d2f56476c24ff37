/*
 * Full examples browser built on the generic panel. It adds header buttons for errors, filters,
 * adding code, clearing, downloading and changing the directory, each bound to a command on
 * IMainExamples and to the panel theme. The tree gets one site-item column whose rename and remove
 * commands are pushed in from the model through delegate bindings. Right-click selects the row
 * under the cursor and shows the menu the model supplies for it. Double-click, expand and collapse
 * forward to async model or item calls, and their errors are logged rather than thrown. The model
 * is opened each time the panel is shown.
 */
namespace RhinoCodeEditor.Components
{
  using System;
  using Eto.Drawing;
  using Eto.Forms;
  using Rhino.Runtime.Code;
  using Rhino.Runtime.Code.Editor.Aspects;
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;
  using System.Linq.Expressions;

  public class MainExamples : EditorExamples<IMainExamples>
  {
    #region Properties

    /// <summary>
    /// The tree's column cell; it receives the model's rename and remove commands and this panel's
    /// theme, none of which it gets through the data context.
    /// </summary>
    protected readonly SiteItemCell m_dataCell;

    #endregion

    #region Constructors

    public MainExamples()
    {
      // Right side buttons
      // #1 Show errors.
      var showErrors = new PushButton(true);
      showErrors.CommandBinding.BindDataContext(
        (IMainExamples m) => m.OpenErrorsCommand);
      // The button and the separator after it share the HasErrors binding, so both appear and
      // disappear together.
      showErrors.VisibleBinding.BindDataContext(
        (IMainExamples m) => m.HasErrors);
      showErrors.ThemeBinding.Bind(this,
          t => t.Theme);
      m_header.RightTray.AddToTray(showErrors);

      // #1.5 Error seperator.
      var errorSep = m_header.RightTray.AddSeparatorToTray();
      errorSep.ThemeBinding.Bind(this,
          t => t.Theme);
      errorSep.VisibleBinding.BindDataContext(
        (IMainExamples m) => m.HasErrors);

      // #2 View filters.
      var viewFilters = new ToggleButton(true);
      viewFilters.CommandBinding.BindDataContext(
        (IMainExamples m) => m.FilterCommand);
      viewFilters.ThemeBinding.Bind(this,
          t => t.Theme);
      m_header.RightTray.AddToTray(viewFilters);

      // #2.5 seperator.
      var sep = m_header.RightTray.AddSeparatorToTray();
      sep.ThemeBinding.Bind(this,
          t => t.Theme);

      // #3 Add code file.
      var addCode = new PushButton(true);
      addCode.CommandBinding.BindDataContext(
        (IMainExamples m) => m.AddCodeCommand);
      addCode.ThemeBinding.Bind(this,
          t => t.Theme);
      m_header.RightTray.AddToTray(addCode);

      // #4 Clear directory.
      var clearDir = new PushButton(true);
      clearDir.CommandBinding.BindDataContext(
        (IMainExamples m) => m.ClearDirectoryCommand);
      clearDir.ThemeBinding.Bind(this,
          t => t.Theme);
      m_header.RightTray.AddToTray(clearDir);

      // #5 Download examples.
      var examples = new PushButton(true);
      examples.CommandBinding.BindDataContext(
        (IMainExamples m) => m.DownloadExamplesCommand);
      examples.ThemeBinding.Bind(this,
          t => t.Theme);
      m_header.RightTray.AddToTray(examples);

      // #6 Change directory.
      var changes = new PushButton(true);
      changes.CommandBinding.BindDataContext(
        (IMainExamples m) => m.ChangeDirectoryCommand);
      changes.ThemeBinding.Bind(this,
          t => t.Theme);
      m_header.RightTray.AddToTray(changes);

      // Site tree data cell setup.
      m_dataCell = new(m_tree);
      m_tree.Columns.Add(m_dataCell.CreateColumn());

      // Expand and reduce tree items.
      m_tree.Expanded += OnTreeExpanded;
      m_tree.Collapsed += OnTreeReduced;

      // On tree event.
      m_tree.MouseDoubleClick += OnTreeMouseDouble;

      // Whenever the model's RenameOneCommand changes, it is copied into the data cell; the null
      // getter makes this one-way.
      this.BindDataContext(Binding.Delegate(null,
          (MainExamples p, IOneCommand<Window, ILibraryItem> c) => p.m_dataCell.RenameOneCommand = c)
        ,
        Binding.Property(
          (IMainExamples m) => m.RenameOneCommand));

      this.BindDataContext(Binding.Delegate(null,
          (MainExamples p, IOneCommand<Window, ILibraryItem> c) => p.m_dataCell.RemoveOneCommand = c)
        ,
        Binding.Property(
          (IMainExamples m) => m.RemoveOneCommand));
    }

    #endregion

    #region Methods

    #region Overrides

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      // The data cell is not a bound control, so the theme is copied by hand after the base has
      // handled its own part.
      m_dataCell.Theme = this.Theme;
    }

    protected override void OnTreeMouseDown(object? sender, MouseEventArgs e)
    {
      base.OnTreeMouseDown(sender, e);

      // A true result from TryGrab means the press was taken by the inherited grab logic, and
      // nothing else runs.
      var cont = TryGrab(e);
      if (cont) return;

      var model = GetModel();
      if (model is null) return;

      // Alternate is the secondary (right) mouse button in Eto.
      if (e.Buttons.HasFlag(MouseButtons.Alternate))
      {
        // The location is round-tripped through screen coordinates to give a PointF in the tree's
        // own space for GetCellAt.
        PointF mouse = m_tree.PointFromScreen(m_tree.PointToScreen(e.Location));
        var cell = m_tree.GetCellAt(mouse);
        var item = cell?.Item as ITreeGridItem;
        if (item is not null)
        {
          // The clicked row is selected first so that the menu acts on it; this also raises the
          // tree's SelectionChanged handler.
          m_tree.SelectedItem = item;
          var exItem = item as IExampleItem;
          IGroupMenu? menu;
          // Rows that are not IExampleItem, or for which the model offers no menu, are selected
          // but get no menu.
          if (exItem is not null && model.TryGetMenu(exItem, out menu))
          {
            var cm = new EditorMenu();
            cm.DataStoreBinding.Bind(menu,
              m => m.Menus);
            cm.ThemeBinding.Bind(this,
                m => m.Theme);
            cm.Show(FindParent<Window>());
          }
        }
      }
    }

    protected virtual async void OnTreeMouseDouble(object? sender,
      MouseEventArgs e)
    {
      try
      {
        // Async void handler: any exception is caught and logged here because none can reach the
        // caller.
        await GetModel()?.OpenSelectedCommand?.Execute();
      }
      catch (Exception err)
      {
        RhinoCode.Logger.Error(
          $"Error when opening example tree item | {err}");
      }
    }

    protected virtual async void OnTreeExpanded(object? sender,
      TreeGridViewItemEventArgs e)
    {
      try
      {
        // Only items that report IsExpandable are asked to load children; failures are logged, not
        // thrown.
        if (e.Item is IExampleItem item && item.IsExpandable)
        {
          await item.TryExpand();
        }
      }
      catch (Exception err)
      {
        RhinoCode.Logger.Error(
          $"Error expanding example tree item  | {err}");
      }
    }

    protected virtual async void OnTreeReduced(object? sender,
       TreeGridViewItemEventArgs e)
    {
      try
      {
        // Only items currently marked Expanded are reduced, so a collapse of an unexpanded row
        // does nothing.
        if (e.Item is IExampleItem item && item.Expanded)
        {
          await item.TryReduce();
        }
      }
      catch (Exception err)
      {
        RhinoCode.Logger.Error(
          $"Error reducing example tree item  | {err}");
      }
    }

    /// <inheritdoc />
    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      // Runs on every show; with no model this is skipped.
      GetModel()?.Open();
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Unhooks the three handlers added in this class's constructor before the base tears down
        // the tree.
        m_tree.MouseDoubleClick -= OnTreeMouseDouble;
        m_tree.Collapsed -= OnTreeReduced;
        m_tree.Expanded -= OnTreeExpanded;
      }
      base.Dispose(disposing);
    }

    #endregion

    #endregion
  }
}
