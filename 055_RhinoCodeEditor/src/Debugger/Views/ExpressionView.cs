/*
 * Shows debugger expression results in a tree grid with name-with-icon, value and type columns.
 * Each refresh gets the current frame and the one before it. On each debug update the current
 * frame becomes the previous one before the new frame is read. When debugging stops, the previous
 * frame is cleared and every item is frozen. Columns after a given one flex to fill the width, and
 * a right-click menu copies the selected value.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.UI;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RhinoCodeEditor.Debugger.Views;

internal interface IExpressionView : IDebuggerView
{
    bool HasSelectedExpression { get; }
    void ToggleExpanded(bool expanded);
}

internal abstract class ExpressionView<TResult, TItem> :
    DebuggerItemView<TItem, ExpressionView<TResult, TItem>.ViewRootItem>, IExpressionView
    where TResult : IDebugExpressionResult
    where TItem : ExpressionsViewItem<TResult>
{
    public bool IncludePrivateScope { get; private set; } = false;

    /// <summary>
    /// Top node of the tree; because IsSameExpandable returns false, it never matches a stored
    /// expand state.
    /// </summary>
    public sealed class ViewRootItem : TreeGridItem, IExpressionsViewItem<TResult>
    {
        public TResult m_result { get; }
        public IEnumerable<IExpressionsViewItem<TResult>> Expandables => Children.OfType<IExpressionsViewItem<TResult>>();

        public void Expand() => Expanded = true;

        /// <summary>
        /// Records the Expanded flag of each expandable descendant, depth first; a child already
        /// present, judged by IsSameExpandable, is neither stored again nor walked.
        /// </summary>
        public ExpressionsViewItemExpandStates GetExpandStates()
        {
            var states = new ExpressionsViewItemExpandStates();
            GetStates(states, this);
            return states;
        }

        public bool IsSameExpandable(IExpandable<IExpressionsViewItem<TResult>> other) => false;

        void GetStates(ExpressionsViewItemExpandStates states, IExpressionsViewItem<TResult> item)
        {
            foreach (var child in (item as IExpandable<IExpressionsViewItem<TResult>>).Expandables)
            {
                if (!states.ContainsKey(child))
                {
                    states.Add(child, child.Expanded);
                    GetStates(states, child);
                }
            }
        }
    }
    public bool HasSelectedExpression => SelectedItem is TItem;

    /// <summary>
    /// Reads its icon from Values[0] and its name from Values[1], the slots ExpressionsViewItem
    /// fills; the value and type columns read slots 2 and 3.
    /// </summary>
    protected readonly ExpressionsViewColumn m_expressions = new()
    {
        HeaderText = Localization.LocalizeString("Name", 158),
        DataCell = new ImageTextCell(0, 1)
        {
            TextAlignment = TextAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
        },
        MinWidth = 100,
    };

    protected readonly ExpressionsViewColumn m_resultValues = new()
    {
        HeaderText = Localization.LocalizeString("Value", 159),
        DataCell = new TextBoxCell(2)
        {
            TextAlignment = TextAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
        },
        MinWidth = 50,
    };

    protected readonly ExpressionsViewColumn m_resultTypes = new()
    {
        HeaderText = Localization.LocalizeString("Type", 497),
        DataCell = new TextBoxCell(3)
        {
            TextAlignment = TextAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
        },
        MinWidth = 50,
    };

    protected ExecFrame m_previousFrame = ExecFrame.Empty;

    protected readonly ContextMenu m_contextMenu = new();
    private readonly ButtonMenuItem _copyValueItem = new()
    {
        Text = Localization.LocalizeString("Copy Value", 498)
    };

    private bool _widthLocked = false;

    public ExpressionView()
    {
        ShowHeader = true;
        GridLines = GridLines.Horizontal;
        Columns.Add(m_expressions);
        Columns.Add(m_resultValues);
        Columns.Add(m_resultTypes);

        m_contextMenu.Items.Add(_copyValueItem);
        _copyValueItem.Click += OnCopySelectedValue;
    }

    public virtual void View(Code code, bool includePrivateScope)
    {
        IncludePrivateScope = includePrivateScope;
        Refresh(code, m_currentFrame, m_previousFrame);
    }

    public virtual void ViewFrame(Code code, IDebugControls controls, ExecFrame frame)
    {
        // Compares the new frame with the held previous frame before recording it as current; the
        // previous frame is left unchanged here.
        Refresh(code, frame, m_previousFrame);
        (m_currentFrame) = frame;

        FixWidths();
    }

    protected abstract void Refresh(Code code, ExecFrame frame, ExecFrame fromFrame);

    public void ToggleExpanded(bool expanded)
    {
        foreach (var item in m_root.Children)
        {
            item.Expanded = expanded;
        }

        ReloadData();
        FixWidths();
    }
    #region Events

    public override void View(Code code, IDebugControls controls)
    {
        Refresh(code, m_currentFrame, m_previousFrame);
    }

    public override void OnDebugUpdated(Code code, IDebugControls controls)
    {
        // Update frames
        (m_previousFrame) = m_currentFrame;
        // The old current frame was saved as previous just above, so the refresh compares this new
        // thread frame against it.
        var newFrame = controls.Results.CurrentThread.CurrentFrame;

        Refresh(code, newFrame, m_previousFrame);
        (m_currentFrame) = newFrame;

        FixWidths();
    }

    public override void OnDebugStopped(Code code, IDebugControls controls)
    {
        // Freezing gives each item the unset icon and drops its children, so the last values stay
        // visible but can no longer be expanded.
        m_previousFrame = ExecFrame.Empty;
        FreezeItemsRecursive(m_root);
        ReloadData();
    }
    #endregion

    /// <summary>
    /// Restores saved states top-down: a child recorded as expanded is expanded, which rebuilds its
    /// children, and the recursion then visits those new children. Lookup goes through
    /// IsSameExpandable, so freshly created items match recorded ones; a missing entry yields false
    /// and leaves the child as it is.
    /// </summary>
    protected void SetExpandStatesAsync(ExpressionsViewItemExpandStates states, IExpressionsViewItem<TResult> item)
    {
        foreach (var child in (item as IExpandable<IExpressionsViewItem<TResult>>).Expandables.ToArray())
        {
            if (states.TryGetValue(child, out bool expanded) & expanded)
            {
                child.Expand();
            }

            SetExpandStatesAsync(states, child);
        }
    }

    /// <summary>
    /// Fits from the first column, so only the columns after it take up spare or missing width.
    /// </summary>
    protected override void FixWidths() => FixWidths(0);

    protected override void OnColumnWidthChanged(GridColumnEventArgs e)
    {
        base.OnColumnWidthChanged(e);
        
        if (_widthLocked) return;
        
        var column = (ExpressionsViewColumn)e.Column;
        // A column the user resizes stops flexing, and only the columns to its right are refitted.
        column.CanFlex = false;
        FixWidths(Columns.IndexOf(column));
    }

    protected override void OnExpanded(TreeGridViewItemEventArgs e)
    {
        base.OnExpanded(e);

        if (e.Item is TItem item && item.CanExpand)
        {
            // Expanding builds the real children in place of the placeholder child; then that row
            // is reloaded and the columns refitted.
            item.Expand();
            ReloadItem(item);
            FixWidths(0);
        }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        // Right-click selects the row under the pointer before showing the menu, so the copy acts
        // on that row; rows that are not TItem get no menu.
        if (e.Buttons.HasFlag(MouseButtons.Alternate))
        {
            if (GetCellAt(e.Location)?.Item is TItem item)
            {
                SelectedItem = item;
                m_contextMenu.Show();
            }
        }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        
        var cell = GetCellAt(e.Location);
        // Shows the error description as a tooltip only over errored items; otherwise the tooltip
        // is left as it was.
        if (cell is not null && cell.Item is TItem item && item.IsErrored)
        {
            ToolTip = item.Description;
        }
    }

    public class ExpressionsViewItemExpandStates : ExpandStates<IExpressionsViewItem<TResult>>
    {
        public ExpressionsViewItemExpandStates() : base(new ExpressionsViewItemComparer()) { }

        sealed class ExpressionsViewItemComparer : ExpandableComparer
        {
            public override int GetHashCode(IExpressionsViewItem<TResult> obj) => obj.GetHashCode();
        }
    }

    /// <summary>
    /// Spreads the gap between the usable width (control width minus 35, floored at 0) and the
    /// columns' total over the flexible columns after fromIndex, in order. For example, a width of
    /// 435 gives 400 usable; columns of 150, 100 and 100 total 350. With fromIndex 0, the second
    /// column grows to 150 and the gap reaches 0. A negative gap shrinks columns instead.
    /// </summary>
    void FixWidths(int fromIndex)
    {
        // The lock keeps OnColumnWidthChanged from treating these widths as user resizes.
        _widthLocked = true;

        var space = Width - 35;
        space = space > 0 ? space : 0;

        if (space > 0)
        {
            var totalWidth = Columns.Sum(c => c.Width);
            var deficiency = space - totalWidth;

            var flexibleColumns = Columns
                .Skip(fromIndex + 1)
                .OfType<ExpressionsViewColumn>()
                .Where(c => c.CanFlex);

            foreach (var column in flexibleColumns)
            {
                if (deficiency == 0) break;

                var before = column.Width;
                column.Width += deficiency;

                // Subtracts only the change the column actually took, so any remainder passes to
                // the next flexible column.
                deficiency -= column.Width - before;
            }
        }

        _widthLocked = false;
    }

    void FreezeItemsRecursive(TreeGridItem item)
    {
        (item as TItem)?.Freeze();
        foreach (var child in item.Children.OfType<TreeGridItem>())
        {
            FreezeItemsRecursive(child);
        }
    }

    void OnCopySelectedValue(object? sender, EventArgs e)
    {
        if (SelectedItem is TItem item)
        {
            // Copies the stored value text, which holds only the first line of the value's
            // representation.
            Clipboard.Instance.Text = item.GetValueRepr();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _copyValueItem.Click -= OnCopySelectedValue;
        }

        base.Dispose(disposing);
    }

    event EventHandler<EventArgs>? IDebuggerView.SelectionChanged
    {
        add => this.SelectionChanged += value;
        remove => this.SelectionChanged -= value;
    }

    protected class ExpressionsViewColumn : GridColumn
    {
        public bool CanFlex { get; set; } = true;

        public ExpressionsViewColumn()
        {
            Editable = false;
            AutoSize = false;
            Sortable = false;
        }
    }
}
