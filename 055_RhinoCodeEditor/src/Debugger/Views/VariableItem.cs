/*
 * Row for one debugger variable in an expressions view, showing its identifier, value and type,
 * with an icon for its state. A new item marks a modified variable that can be modified, or
 * otherwise a static-scope one. Later results switch between the modified and ok markers, and
 * freezing removes the icon.
 */
using System;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Debugger.Views
{
    internal sealed class VariableItem : ExpressionsViewItem<DebugExpressionExecVariableResult>
    {
        public ExecVariable Variable => m_result.Result;

        public VariableItem(DebugExpressionExecVariableResult result, bool isModified = false, bool canBeModified = true) : base(result, isModified, canBeModified)
        {
            ExecVariable variable = m_result.Result;
            // Example: with isModified true but canBeModified false, the modified marker is
            // skipped. A static-scope variable then shows the static marker, and any other
            // variable shows none.
            SetIcon(
                m_isModified && m_canBeModified
                ? m_modifiedMarker
                : variable.Attributes.HasFlag(ExecVariableAttribute.StaticScope)
                ? m_staticScopeMarker
                : null);
            SetExpressionString(variable.Id.Identifier);
            SetValueAndType(variable);
        }

        public override void SetResult(DebugExpressionExecVariableResult result, bool isModified)
        {
            base.SetResult(result, isModified);
            SetIcon(m_isModified
                ? m_modifiedMarker
                : m_okMarker);
        }

        public override void Freeze()
        {
            base.Freeze();
            SetIcon(null);
        }

        public override bool IsSameExpandable(IExpandable<IExpressionsViewItem<DebugExpressionExecVariableResult>> other)
        {
            // Items are matched by expression alone, so a new result for the same expression
            // counts as the same expandable even when its value changed.
            return other is VariableItem item && m_result.Expression.Equals(item.m_result.Expression);
        }

        public override int GetHashCode()
        {
            return m_result.Result.GetHashCode();
        }

        protected override bool IsPrivate(IDebugExpressionResult result)
        {
            return result is DebugExpressionExecVariableResult variable && variable.Result.Attributes.HasFlag(ExecVariableAttribute.Private);
        }

        protected override bool TryCreateItem(IDebugExpressionResult result, out ExpressionsViewItem<DebugExpressionExecVariableResult>? item)
        {
            item = null;
            if (result is DebugExpressionExecVariableResult variable)
            {
                // Child items get the default flags, not modified and modifiable. Results of any
                // other kind produce no item.
                item = new VariableItem(variable);
                return true;
            }

            return false;
        }
    }
}
