/*
 * Extends the mini examples panel with header buttons for filtering, clearing the directory,
 * reloading and changing the examples location, each bound to a command of the IMainExamples data
 * context. It also adds one expanding column drawn by ItemCell. Tree selection is copied into the
 * IsSelected flags of MainExamplesVM items. Expanding or collapsing a node asks the model to
 * Expand or Reduce it, and the node is reloaded only when that succeeds.
 */
using Eto.Drawing;
using Eto.Forms;
using System.Diagnostics.CodeAnalysis;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using IExampleItem = Rhino.Runtime.Code.Editor.Aspects.IExampleItem;

namespace RhinoCodeEditor.Components;

internal class MainExamplesPanel : MiniExamplesPanel
{
    protected readonly ItemCell m_dataCell;

    public MainExamplesPanel(Window owner) : base(owner)
    {
      var filterBtn = new PushButton();
      filterBtn.CommandBinding.BindDataContext<IMainExamples>(m => m.FilterCommand);
      filterBtn.ThemeBinding.Bind<MainExamplesPanel>(this, t => t.Theme);
      // Added in this order, with a separator after the filter button.
      m_header.RightTray.AddToTray(filterBtn);
      m_header.RightTray.AddSeparatorToTray();
      var clearDirectoryButton = new PushButton();
      clearDirectoryButton.CommandBinding.BindDataContext<IMainExamples>(m => m.ClearDirectoryCommand);
      clearDirectoryButton.ThemeBinding.Bind<MainExamplesPanel>(this, t => t.Theme);
      m_header.RightTray.AddToTray(clearDirectoryButton);
      var reloadButton = new PushButton();
      reloadButton.CommandBinding.BindDataContext<IMainExamples>(m => m.GetExamplesCommand);
      reloadButton.ThemeBinding.Bind<MainExamplesPanel>(this, t => t.Theme);
      m_header.RightTray.AddToTray(reloadButton);
      var changeLocationBtn = new PushButton();
      changeLocationBtn.CommandBinding.BindDataContext<IMainExamples>(m => m.ChangeDirectoryCommand);
      changeLocationBtn.ThemeBinding.Bind<MainExamplesPanel>(this, t => t.Theme);
      m_header.RightTray.AddToTray(changeLocationBtn);

      m_dataCell = new ItemCell();
      m_treeControl.Columns.Add(new GridColumn
      {
        DataCell = m_dataCell,
        AutoSize = true,
        Resizable = false,
        Editable = false,
        Expand = true,
      });
    }

    protected IMainExamples? GetModel()
    {
      return DataContext as IMainExamples;
    }

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      // The cell is not theme-bound like the buttons, so it is handed the theme here on each
      // change.
      m_dataCell.Theme = Theme;
    }

    protected override void OnTreeSelectionChanged(object? sender, EventArgs e)
    {
      // Only a MainExamplesVM model is updated: every item is unselected first, then each selected
      // ExampleItem is flagged, so the flags follow the tree's current multi-selection.
      if (GetModel() is MainExamplesVM model)
      {
        model.UnSelect();
        foreach (var item in m_treeControl.SelectedItems)
        {
          if (item is MainExamplesVM.ExampleItem exampleItem)
          {
            exampleItem.IsSelected = true;
          }
        }
      }
    }

    protected override async void OnTreeItemExpanded(object? sender, TreeGridViewItemEventArgs e)
    {
      // As an async void handler, this method has no caller to observe failures, so errors are
      // logged here. With no model, awaiting the null result of the conditional call throws
      // NullReferenceException, which this catch also logs.
      try
      {
        if (e.Item is EditorExamplesVM.ExampleTreeItem item)
        {
          var result = await GetModel()?.Expand(item)!;
          // The item is reloaded only on success, so the tree redraws it from the model's updated
          // state.
          if (result.Success) m_treeControl.ReloadItem(e.Item);
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error expanding example tree item  | {ex}");
      }
    }
    protected override async void OnTreeItemCollapsed(object? sender, TreeGridViewItemEventArgs e)
    {
      try
      {
        if (e.Item is EditorExamplesVM.ExampleTreeItem item)
        {
          // Mirrors expansion: Reduce is awaited, and the item is reloaded only when it succeeds.
          var result = await GetModel()?.Reduce(item)!;
          if (result.Success) m_treeControl.ReloadItem(e.Item);
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error reducing example tree item  | {ex}");
      }
    }
    protected class ItemCell : LibraryItemCell<LibraryItemDrawable<IExampleItem>, IExampleItem>
    {
      /// <summary>
      /// Supplies the drawable type used to render each example item.
      /// </summary>
      protected override LibraryItemDrawable<IExampleItem> CreateDrawable() => new LibraryItemDrawable<IExampleItem>();
    }
  }
