/*
 * Shows a headerless, single-column list of option groups for a TModel, drawing each row with an
 * ItemDrawable that picks an icon by group kind and change state. When the data context is a
 * TModel, the model itself becomes the grid's rows, and its CurrentIndex is bound two ways to the
 * selected row through a delegate binding that listens to SelectedRowsChanged. Theme changes are
 * passed on to the one shared cell so that rows draw with the current theme.
 */
using System;
using System.Linq;

using Rhino.Runtime.Code.Editor.Aspects;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Components
{
  public class GroupGridView<TModel> : BaseGridView
    where TModel : class, IEditorOptions
  {
    protected readonly ItemCell m_dataCell;

    public GroupGridView()
    {
      ShowHeader = false;
      GridLines = GridLines.None;
      RowHeight = Ruler.ItemHeight;

      // Empty and multiple selection are off, so the selection is a single row index that matches
      // CurrentIndex.
      AllowEmptySelection = false;
      AllowMultipleSelection = false;
      AllowColumnReordering = false;

      var selectedRowBinding = Binding.Delegate<BaseGridView, int>
      (
        gv => gv.SelectedRow,
        (gv, i) =>
        {
          // Writes from the model are ignored while the grid has no rows; for example,
          // CurrentIndex 0 on an empty store does nothing.
          if (gv.DataStore is null || !gv.DataStore.Any()) { return; }
          // Selecting and scrolling happen only when the index differs from the selected row, so a
          // value of 2 with row 2 already selected changes nothing; a negative index clears the
          // selection.
          if (i >= 0) { if (gv.SelectedRow != i) { gv.SelectRow(i); gv.ScrollToRow(i); } }
          else gv.UnselectAll();
        },
        (pg, h) => pg.SelectedRowsChanged += h,
        (pg, h) => pg.SelectedRowsChanged -= h
      );

      this.BindDataContext(selectedRowBinding, Binding.Property((TModel m) => m.CurrentIndex), DualBindingMode.TwoWay);

      m_dataCell = new ItemCell();
      Columns.Add(m_dataCell.CreateColumn());
    }

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      m_dataCell.Theme = Theme;
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
      // A context that is not a TModel, including null, empties the grid.
      if (DataContext is TModel model) { DataStore = model.CastEnumerableOfObject(); }
      else DataStore = null;
      base.OnDataContextChanged(e);
    }

    protected class ItemDrawable : ItemDrawable<IOptionsGroupAspect>
    {
      protected bool m_hasChanges;
      public BindableBinding<ItemDrawable, bool> HasChangesBinding
      {
        get { return new BindableBinding<ItemDrawable, bool>(this, Binding.Property((ItemDrawable r) => r.HasChanges)); }
      }

      /// <summary>
      /// The row is redrawn only when the value actually changes.
      /// </summary>
      public bool HasChanges
      {
        get { return m_hasChanges; }
        set
        {
          if (m_hasChanges != value)
          {
            m_hasChanges = value;
            OnPropertyChanged(nameof(HasChanges));
            Invalidate();
          }
        }
      }

      protected Size m_spacing = new Size(Ruler.Spacing, Ruler.Spacing);

      public ItemDrawable()
      {
        // Each row's HasChanges follows the HasChanges of the group in its data context.
        HasChangesBinding.BindDataContext((IOptionsGroupAspect g) => g.HasChanges);
      }

      protected bool TryGetIcon(IOptionsGroupAspect group, out Icon icon)
      {
        // Changed groups ask for the Toggled style of whichever icon is found.
        IconStyle style = group.HasChanges ? IconStyle.Toggled : IconStyle.Default;

        // Lookup order is language groups by their LanguageSpec, then key option groups, then the
        // general options icon, which also serves when an earlier lookup fails.
        if
        (
          group is IEditorLanguageOptions genlang &&
          Theme.TryGetIcon(genlang.LanguageSpec, out icon, style)
        )
        { return true; }

        if
        (
          group is IEditorKeyOptions &&
          Theme.TryGetIcon(UI.Icons.OptionsKeys, out icon, style)
        )
        { return true; }

        if (Theme.TryGetIcon(UI.Icons.OptionsGeneral, out icon, style)) { return true; }

        // Returns false only when the theme lacks even the general options icon.
        return false;
      }
    }

    protected class ItemCell : ItemCell<ItemDrawable, IOptionsGroupAspect>
    {
      protected override ItemDrawable CreateDrawable() { return new ItemDrawable(); }
    }
  }
}
