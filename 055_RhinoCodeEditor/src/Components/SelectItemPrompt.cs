/*
 * SelectItemPrompt is a popup that lets the user pick one item of type T from a list. Its
 * DataContext is an ISelectorAspect<T>: the search box text is bound to the model's SearchTerm,
 * the model itself becomes the grid's rows, and the grid's selected row is bound both ways to the
 * model's CurrentIndex. In the search box, Enter submits, Escape cancels, and Up/Down ask the
 * model to move its selection. A click on a row sets the model's Current and submits at once.
 * Mouse movement records the row under the pointer so the abstract Paint can draw it with a hover
 * look. Pushed messages and errors switch the layout to one with a label above the search tray.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Eto.Forms;
using Eto.Drawing;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// Represents an abstract prompt that allows you to search through,
    /// iterate and select an item.
    /// </summary>
    /// <remarks>
    /// It is best to inherit from <see cref="SelectItemPrompt{T}"/> and to implement the
    /// <see cref="Paint(T, CellPaintEventArgs, bool)"/> in order to draw and handle the selection
    /// of each item.
    /// </remarks>
    /// <typeparam name="T">The type of item you wish to select.</typeparam>
    public abstract class SelectItemPrompt<T> : PromptForm
    {
        protected readonly PromptLabel m_label;
        protected readonly SearchBoxTray m_fieldTray;
        protected readonly GridView m_grid;

        protected ISelectorAspect<T> m_selector;

        /// <summary>
        /// When true, closing the form hides it and cancels the close, so the same instance can be
        /// shown again.
        /// </summary>
        protected bool m_hideOnClose;
        /// <summary>
        /// The hover target is set by mouse movement over the grid and cleared on grid leave and on
        /// closing. OnCellPaint compares the item by reference to decide which row paints as
        /// hovered.
        /// </summary>
        protected int? m_highlightedRow;
        protected object m_highlightedItem;

        protected SelectItemPrompt(Window owner)
            : base(owner)
        {
            m_label = new PromptLabel();
            m_fieldTray = new SearchBoxTray(100)
            {
                BorderLeft = 1,
                BorderTop = 1,
                BorderRight = 1,
                BorderBottom = 1,
                PaddingTop = 1,
                PaddingBottom = 1,
                LeftTraysPadding = 1,
                RightTraysPadding = 1,
            };
            m_grid = new GridView
            {
                ShowHeader = false,
                GridLines = GridLines.None,
                RowHeight = Ruler.ItemHeight,
                AllowEmptySelection = true,
                AllowMultipleSelection = false,
                AllowColumnReordering = false,
                Border = BorderType.None,
            };

            m_label.ThemeBinding.Bind(this, c => c.Theme);
            m_fieldTray.ThemeBinding.Bind(this, c => c.Theme);

            m_fieldTray.SearchBox.TextBinding.BindDataContext((ISelectorAspect<T> m) => m.SearchTerm);
            m_fieldTray.SearchBox.KeyDown += OnSearchBoxKeyDown;

            var cell = new DrawableCell();
            cell.Paint += OnCellPaint;

            var gridColumn = new GridColumn
            {
                DataCell = cell,
                Resizable = false,
                Editable = false,
                Expand = true,
            };
            m_grid.Columns.Add(gridColumn);

#pragma warning disable RC0012
            // This adapts GridView.SelectedRow into a bindable value whose changes are reported
            // through SelectedRowsChanged, so it can take part in a two-way binding.
            var selectedRowBinding = Binding.Delegate<GridView, int>(gv => gv.SelectedRow, (gv, i) =>
            {
                // Writes are dropped while the grid has no data store or no rows, so a model index
                // set before any items exist does nothing.
                if (gv.DataStore is null || !gv.DataStore.Any())
                    return;

                // A negative index clears the selection. A repeated write of the row that is
                // already selected is skipped.
                if (i >= 0 && gv.SelectedRow != i)
                {
                    gv.SelectRow(i);
                    // Scrolling keeps a selection moved from the keyboard visible in the list.
                    gv.ScrollToRow(i);
                }
                else if (i < 0)
                {
                    gv.UnselectAll();
                }
            }, (gv, h) => gv.SelectedRowsChanged += h, (gv, h) => gv.SelectedRowsChanged -= h);

            // Grid selection and the model's CurrentIndex now follow each other in both
            // directions.
            m_grid.BindDataContext(selectedRowBinding, Binding.Property((ISelectorAspect<T> m) => m.CurrentIndex), DualBindingMode.TwoWay);

            // Note: To modify the selection, you must modify the GridView.SelectedRow property.
            // This can be achieved by doing the following:
            // 1) SelectRow(int);
            // 2) SelectedRows.Add(int);
            // 3) SelectedRows.Clear();
            // 4) UnselectAll();
            // 5) UnselectRow(int);
#pragma warning restore RC0012

            m_grid.MouseDown += OnGridMouseDown;
            m_grid.MouseMove += OnGridMouseMove;
            m_grid.MouseLeave += OnGridMouseLeave;

            // The model's Messages feed the form's message binding. The layout inside m_bg is
            // assigned in OnMessagePushed and OnErrorPushed in this class.
            MessagesBinding.BindDataContext((ISelectorAspect<T> m) => m.Messages);
            Content = m_bg;
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            var model = DataContext as ISelectorAspect<T>;
            if (model is not null)
            {
                // The model itself, viewed as a sequence of objects, becomes the grid's rows. Any
                // other DataContext leaves the grid empty.
                m_grid.DataStore = model.CastEnumerableOfObject();
            }
            else
            {
                m_grid.DataStore = null;
            }

            // The data store is replaced before the base handling runs, so it is already in place
            // for the rest of the data-context change.
            base.OnDataContextChanged(e);
        }

        protected ISelectorAspect<T> GetModel()
        {
            return DataContext as ISelectorAspect<T>;
        }

        protected override void Cancel()
        {
            OnCancelling();

            // The model's Current is reset to default(T) and the prompt released only when
            // m_action equals Action.Cancel after OnCancelling has run. Otherwise the prompt stays
            // as it is.
            if (Action.Cancel == m_action)
            {
                var model = GetModel();
                if (model is not null)
                {
                    model.Current = default;
                }

                Release();
            }
        }

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            m_grid.BackgroundColor = Theme.PromptFieldColor;
        }

        protected override void OnMessagePushed(string message)
        {
            base.OnMessagePushed(message);
            {
                m_label.TextColor = m_defaultTextColor;
                m_label.Text = message;
                // A null or empty message restores the plain layout without the label. Any other
                // text shows the label above the search tray.
                m_bg.Content = string.IsNullOrEmpty(message) ? CreateLayout() : CreateMessageLayout();
            }
        }

        protected override void OnErrorPushed(string message)
        {
            base.OnErrorPushed(message);
            {
                m_label.TextColor = m_errorTextColor;
                m_label.Text = message;

                // Errors always use the label layout, even for empty text.
                m_bg.Content = CreateMessageLayout();
            }
        }

        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);

            // Default focus on the search box.
            m_fieldTray.SearchBox.Focus();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Reset highlight.
            m_highlightedRow = null;
            m_highlightedItem = null;

            // Without hide-on-close the window closes normally. With it, the close is cancelled
            // and the form is only hidden.
            if (!m_hideOnClose)
                return;

            Visible = false;
            e.Cancel = true;
        }

        /// <summary>
        /// Subclasses get this hook with the T item under the pointer on each mouse move over a row
        /// holding a T.
        /// </summary>
        protected virtual void OnItemMouseHover(T item) { }
        /// <summary>
        /// Runs on mouse move when the pointer is over no cell or a non-T item, and when the
        /// pointer leaves a highlighted grid.
        /// </summary>
        protected virtual void OnItemMouseLeave() { }

        /// <summary>
        /// Allows you the change the base layout.
        /// </summary>
        protected virtual TableLayout CreateLayout()
        {
            var layout = new TableLayout()
            {
                BackgroundColor = Colors.Transparent,
                Spacing = new Size(0, 5),
                Rows =
                {
                    m_fieldTray,
                    m_grid,
                }
            };
            return layout;
        }

        /// <summary>
        /// Allows you the change the layout when a message is pushed into
        /// the prompt.
        /// </summary>
        protected virtual TableLayout CreateMessageLayout()
        {
            var layout = new TableLayout()
            {
                BackgroundColor = Colors.Transparent,
                Spacing = new Size(0, 5),
                Rows =
                {
                    m_label,
                    m_fieldTray,
                    m_grid
                }
            };
            return layout;
        }

        protected void OnCellPaint(object sender, CellPaintEventArgs e)
        {
            // Rows whose item is not a T are left unpainted.
            if (e.Item is not T item)
                return;

            var hovering = (object)item == m_highlightedItem;
#pragma warning disable RC0012
            // Potential enumeration of non collection.
            // We pass in an 'item' as argument, not the full collection.
            Paint(item, e, hovering);
#pragma warning restore RC0012
        }


        /// <summary>
        /// Draws one row's item. hover is true when the item is the one last recorded under the
        /// pointer.
        /// </summary>
        protected abstract void Paint(T value, CellPaintEventArgs args, bool hover);

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void OnSearchBoxKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Keys.Enter:
                    // Marking each handled key stops the search box from processing it as well.
                    e.Handled = true;
                    Submit();
                    break;

                case Keys.Escape:
                    e.Handled = true;
                    Cancel();
                    break;

                case Keys.Down:
                    e.Handled = true;
                    // The model moves its own selection. The success result is discarded, so
                    // pressing Down at the end of the list does nothing visible here.
                    GetModel()?.TrySelectNext(out _);
                    break;

                case Keys.Up:
                    e.Handled = true;
                    GetModel()?.TrySelectPrev(out _);
                    break;
            }
        }

        private void OnGridMouseDown(object sender, MouseEventArgs e)
        {
            var cell = m_grid.GetCellAt(e.Location);
            if (cell is null)
                return;

            // Clicks on empty space, on a non-T item, or with no model are ignored.
            if (cell.Item is not T item)
                return;

            var model = GetModel();
            if (model is null)
                return;

            e.Handled = true;
            // A single click both picks the item and confirms the prompt.
            model.Current = item;
            Submit();
        }

        private void OnGridMouseMove(object sender, MouseEventArgs e)
        {
            var cell = m_grid.GetCellAt(e.Location);
            if (cell is null)
            {
                OnItemMouseLeave();
                return;
            }

            // The row and item are recorded even when the item is not a T, and any cell turns the
            // cursor into a pointer.
            m_highlightedRow = cell.RowIndex;
            m_highlightedItem = cell.Item;
            Mouse.SetCursor(Cursors.Pointer);

            if (cell.Item is T item)
            {
                OnItemMouseHover(item);
                return;
            }

            OnItemMouseLeave();
        }

        private void OnGridMouseLeave(object sender, MouseEventArgs e)
        {
            // Nothing happens when no row was highlighted, for example after a close has already
            // cleared the highlight.
            if (!m_highlightedRow.HasValue)
                return;

            // The row is captured before the fields are cleared, so ReloadData can repaint that
            // row without its hover look.
            var row = m_highlightedRow.Value;

            // Reset highlight.
            m_highlightedRow = null;
            m_highlightedItem = null;

            m_grid.ReloadData(row);
            Mouse.SetCursor(Cursors.Default);
            OnItemMouseLeave();
        }
    }
}
