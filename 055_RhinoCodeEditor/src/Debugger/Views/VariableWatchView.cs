/*
 * Hosts the editable watch list, where users add, edit or delete expressions, and each refresh
 * evaluates every top-level row against the given frame. Expressions are seeded from the debug
 * controls in View and read back through GetExpressions. Each change the user makes raises
 * ExpressionsChanged. While that event is being raised, View returns without rebuilding, so a
 * handler that triggers a View call cannot replace the rows mid-change.
 */
using System.Runtime.CompilerServices;
using Eto.Forms;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.UI;

namespace RhinoCodeEditor.Debugger.Views;

internal delegate void VariableWatchViewExpressionsChanged();

internal sealed class VariableWatchView : ExpressionView<IDebugExpressionResult, VariableWatchItem>
{
    /// <summary>
    /// True only while ExpressionsChanged is being raised.
    /// </summary>
    bool _skipExpressionSet;

    public event VariableWatchViewExpressionsChanged? ExpressionsChanged;

    readonly ButtonMenuItem _editExpressionItem = new() { Text = Localization.LocalizeString("Edit Expression", 539) };

    public VariableWatchView()
    {
        // Editing starts enabled; OnSelectedItemChanged then sets it per selected row.
        m_expressions.Editable = true;
        m_contextMenu.Items.Add(_editExpressionItem);
        _editExpressionItem.Click += OnEditExpression;
    }

    public IEnumerable<DebugExpression> GetExpressions()
    {
        List<DebugExpression> expressions = [];

        foreach (var item in m_root.Children.OfType<VariableWatchItem>())
        {
            expressions.Add(item.GetExpression());
        }
        return expressions;
    }

    public override void View(Rhino.Runtime.Code.Code code, IDebugControls controls)
    {
        if (_skipExpressionSet)
        {
            return;
        }

        // Replaces all current rows, so previous results are gone until the next refresh.
        m_root.Children.Clear();

        // Restore the expressions from last debugging session.
        foreach (var expression in controls.Expressions)
        {
            var item = new VariableWatchItem(expression);
            m_root.Children.Add(item);
        }
        ReloadData();
    }

    public void AddWatchExpression()
    {
        var item = new VariableWatchItem();

        m_root.Children.Add(item);
        ReloadData();
        // Column 1 holds the expression text, and editing opens at once so the placeholder can be
        // typed over.
        BeginEdit(m_root.Children.IndexOf(item), 1);
    }

    public void RemoveExpressions()
    {
        m_root.Children.Clear();
        ReloadData();
        OnExpressionsChanged();
    }

    public override void OnDebugStarted(Rhino.Runtime.Code.Code code, IDebugControls controls)
    {
        // Keep the watched expressions during consecutive debugging sessions.
        // Values will be up to date on next refresh.
    }

    protected override void Refresh(Rhino.Runtime.Code.Code code, ExecFrame frame, ExecFrame fromFrame)
    {
        // Cache the current state to reduce flickering when the results have no changes.
        var states = m_root.GetExpandStates();

        foreach (var item in m_root.Children.OfType<VariableWatchItem>())
        {
            // GetExpression picks up any text edited since the last refresh.
            var expression = item.GetExpression();

            if (frame.Evaluate(expression, out var result))
            {
                // Modification is judged against fromFrame, so a value that differs from that
                // frame gets the modified marker.
                var isModified = frame.HasModifiedResult(result, fromFrame);

                // The view's private-scope setting is copied before SetResult so the row applies
                // the current choice.
                item.IncludePrivateScope = IncludePrivateScope;
                item.SetResult(result, isModified);
            }
            else item.SetError();
        }

        // Reapplies the expand states captured before the rows were updated.
        SetExpandStatesAsync(states, m_root);
        ReloadData();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key is Keys.Delete || e.Key is Keys.Backspace)
        {
            // Delete or Backspace removes the selected row from the top level and reports the
            // change.
            m_root.Children.Remove(SelectedItem!);
            ReloadData();
            OnExpressionsChanged();
            e.Handled = true;
        }

        base.OnKeyDown(e);
    }

    protected override void OnSelectedItemChanged(EventArgs e)
    {
        base.OnSelectedItemChanged(e);

        if (SelectedItem is VariableWatchItem item)
        {
            // While a read-only result row is selected, the expression column cannot be edited.
            m_expressions.Editable = item.IsEditable;
        }
    }

    protected override void OnCellEdited(GridViewCellEventArgs e)
    {
        base.OnCellEdited(e);

        if (e.Item is VariableWatchItem item)
        {
            DebugExpression expression = item.GetExpression();

            // Evaluates immediately against the last frame, so the edited row shows a value
            // without waiting for the next debug step.
            if (m_currentFrame.Evaluate(expression, out var result))
            {
                item.SetResult(result, false);
            }
            else item.SetError();

            ReloadData();
            OnExpressionsChanged();
        }
    }

    void OnExpressionsChanged()
    {
        _skipExpressionSet = true;
        ExpressionsChanged?.Invoke();
        _skipExpressionSet = false;
    }

    void OnEditExpression(object? sender, EventArgs e)
    {
        if (SelectedItem is VariableWatchItem item && item.IsEditable)
        {
            // Only top-level rows are found; for any other row, IndexOf returns -1 and nothing is
            // edited.
            var index = m_root.Children.IndexOf(item);

            if (index >= 0)
            {
                BeginEdit(index, 1);
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Detaches the click handler attached in the constructor.
            _editExpressionItem.Click -= OnEditExpression;
        }
        base.Dispose(disposing);
    }
}
