/*
 * Shows a header-less, single-column list of author entries taken from a model, each row painted
 * as its title text, and keeps the grid's selected row in step with the model's CurrentIndex.
 * Setting a TModel as DataContext fills the DataStore from the model. The ItemCell makes one
 * ItemDrawable per row, and each drawable repaints when its item's Title changes. The theme flows
 * from the grid to the cell, and rows paint nothing until it is set.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
namespace RhinoCodeEditor.Components
{
	public class AuthorsGridView<TModel> : BaseGridView where TModel : class, IMainAuthorsEditor
	{
		protected class ItemDrawable : Components.ItemDrawable<BuildAuthorFields>
		{
			protected Size m_spacing = new Size(Ruler.Spacing, Ruler.Spacing);
			public ItemDrawable()
			{
				// The delegate binding has no getter and its setter only invalidates, so a change
				// to the bound Title simply triggers a repaint.
				IndirectBinding<string> arg = Binding.Delegate<ItemDrawable, string>(null, delegate
				{
					Invalidate();
				});
				IndirectBinding<string> modelBinding = Binding.Property((BuildAuthorFields m) => m.Title);
				this.BindDataContext(arg, modelBinding, DualBindingMode.OneWay);
			}
			protected override void OnPaint(PaintEventArgs e)
			{
				if (Theme != null && Item != null)
				{
					Graphics graphics = e.Graphics;
					Size bounds = GetBounds();
					Font fontPrimary = Theme.FontPrimary;
					// The Y offset centres the primary font visually within the row height.
					float y = fontPrimary.GetVisuallyAlignedY(bounds.Height);
					int itemPadding = Ruler.ItemPadding;
					using SolidBrush brush = new SolidBrush(IsSelected ? Theme.TextAccentActiveColor : Theme.TextActiveColor);
					// Text starts at the item padding and uses the accent colour when the row is
					// selected.
					graphics.DrawText(fontPrimary, brush, itemPadding, y, Item.Title);
				}
			}
		}
		protected class ItemCell : Components.ItemCell<ItemDrawable, BuildAuthorFields>
		{
			protected override ItemDrawable CreateDrawable()
			{
				return new ItemDrawable();
			}
		}
		protected readonly ItemCell m_dataCell;
		public AuthorsGridView()
		{
			base.ShowHeader = false;
			base.GridLines = GridLines.None;
			base.RowHeight = Ruler.ItemHeight;
			base.AllowEmptySelection = false;
			base.AllowMultipleSelection = false;
			base.AllowColumnReordering = false;
			IndirectBinding<int> modelBinding = Binding.Property((TModel m) => m.CurrentIndex);
			// Selection changes made in the grid are reported through SelectedRowsChanged, and
			// model values go through the setter, which does nothing while the store is missing or
			// empty.
			this.BindDataContext(Binding.Delegate((BaseGridView gv) => gv.SelectedRow, delegate(BaseGridView gv, int i)
			{
				if (gv.DataStore != null && gv.DataStore.Any())
				{
					// A negative index clears the selection; an index equal to the current row is
					// skipped.
					if (i >= 0 && gv.SelectedRow != i)
					{
						gv.SelectRow(i);
						gv.ScrollToRow(i);
					}
					else if (i < 0)
					{
						gv.UnselectAll();
					}
				}
			}, delegate(BaseGridView gv, EventHandler<EventArgs> h)
			{
				gv.SelectedRowsChanged += h;
			}, delegate(BaseGridView gv, EventHandler<EventArgs> h)
			{
				gv.SelectedRowsChanged -= h;
			}), modelBinding);
			m_dataCell = new ItemCell();
			// The cell builds the only column the grid has.
			base.Columns.Add(m_dataCell.CreateColumn());
		}
		protected override void OnThemeChanged()
		{
			base.OnThemeChanged();
			// The cell needs the theme because OnPaint skips drawing while Theme is null.
			m_dataCell.Theme = Theme;
		}
		protected override void OnDataContextChanged(EventArgs e)
		{
			if (base.DataContext is TModel tModel)
			{
				// Any DataContext that is not a TModel clears the rows.
				base.DataStore = tModel.CastEnumerableOfObject();
			}
			else
			{
				base.DataStore = null;
			}
			base.OnDataContextChanged(e);
		}
	}
}
