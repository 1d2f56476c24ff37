/*
 * A watch-list row that pairs an expression typed by the user with its latest evaluation result.
 * Rows created blank or from a saved expression stay editable and show the unset marker until a
 * result arrives. Rows built from a result, as TryCreateItem does, are read-only. GetExpression
 * reconciles the cached expression with the text currently in the cell.
 */
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Debugger.Views;

internal sealed class VariableWatchItem : ExpressionsViewItem<IDebugExpressionResult>
{
    DebugExpression _expression = DebugExpression.Empty;

    /// <summary>
    /// Only the result-based constructor clears this, so rows made from watched expressions remain
    /// editable.
    /// </summary>
    public bool IsEditable { get; } = true;

    public VariableWatchItem()
    {
        SetIcon(m_unsetMarker);
        SetExpressionString("Expression");
        SetValueAndType(string.Empty, string.Empty);
    }

    public VariableWatchItem(DebugExpression expression)
    {
        _expression = expression;
        SetIcon(m_unsetMarker);
        SetExpressionString(_expression.ExpressionString);
        SetValueAndType(string.Empty, string.Empty);
    }

    public VariableWatchItem(DebugExpressionExecVariableResult result, bool isModified = false) : base(result, isModified, true)
    {
        _expression = result.Expression;
        IsEditable = false;
        SetIcon(null);
        SetExpressionString(_expression.ExpressionString);
        SetResult(result, isModified);
    }

    public DebugExpression GetExpression()
    {
        var expressionString = GetExpressionString();

        // The expression is rebuilt only when the cell text differs, so an unedited row keeps its
        // original expression instance.
        if (_expression.ExpressionString != expressionString)
        {
            _expression = new DebugExpression(expressionString);
        }
        return _expression;
    }

    public override void SetResult(IDebugExpressionResult result, bool isModified)
    {
        base.SetResult(result, isModified);

        // The icon and value change only when the result holds an ExecVariable; any other result
        // leaves them as the base set them.
        if (m_result.Result is ExecVariable variable)
        {
            // The modified state takes precedence; otherwise editable rows get the ok marker and
            // read-only rows get no icon.
            SetIcon(isModified ? m_modifiedMarker : IsEditable ? m_okMarker : null);
            SetValueAndType(variable);
        }
    }

    /// <summary>
    /// Two watch rows count as the same expandable when their expressions are equal, whatever their
    /// results.
    /// </summary>
    public override bool IsSameExpandable(IExpandable<IExpressionsViewItem<IDebugExpressionResult>>? other)
        => other is VariableWatchItem item && _expression.Equals(item._expression);

    /// <summary>
    /// The hash follows the expression, which keeps it consistent with IsSameExpandable.
    /// </summary>
    public override int GetHashCode() => _expression.GetHashCode();

    protected override bool IsPrivate(IDebugExpressionResult result)
        => result is DebugExpressionExecVariableResult execVariableResult && execVariableResult.Result.Attributes.HasFlag(ExecVariableAttribute.NonPublic);

    protected override bool TryCreateItem(IDebugExpressionResult result, out ExpressionsViewItem<IDebugExpressionResult>? item)
    {
        item = null;

        if (result is DebugExpressionExecVariableResult execVariableResult)
        {
            item = new VariableWatchItem(execVariableResult);
            return true;
        }
        return false;
    }
}
