/*
 * Rebuilds the locals and globals tree from scratch on each refresh, grouping results under scope
 * header rows. Nothing is shown until a refresh, and each new session starts cleared. A theme
 * change loads the header icons, and new headers pick them up on the next refresh.
 */
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;

namespace RhinoCodeEditor.Debugger.Views;

//
// Variables table displaying the locals.
//  -> Globals, protected properties and private fields are not displayed under the globals scope, but under the non-public sub scope.
//

internal sealed class VariablesView : ExpressionView<DebugExpressionExecVariableResult, VariableItem>
{
    /// <summary>
    /// Remains null until the theme supplies an icon; in that case headers are created without one.
    /// </summary>
    Icon? _globalScopeMarker;
    Icon? _privateScopeMarker;

    public override void View(Rhino.Runtime.Code.Code code, IDebugControls controls)
    {
        // No content initially displayed.
    }

    public override void OnDebugStarted(Rhino.Runtime.Code.Code code, IDebugControls controls) => Clear();

    protected override void OnThemeChanged()
    {
        base.OnThemeChanged();
        
        if (Theme.TryGetIcon("editor.consoles.expressions.globalScope", out var icon, UI.IconStyle.Default, UI.IconSize.Compact))
        {
            _globalScopeMarker = icon;
        }

        if (Theme.TryGetIcon("editor.consoles.expressions.privateScope", out icon, UI.IconStyle.Default, UI.IconSize.Compact))
        {
            _privateScopeMarker = icon;
        }
    }

    protected override void Refresh(Rhino.Runtime.Code.Code code, ExecFrame frame, ExecFrame fromFrame)
    {
        // The old rows are snapshotted before clearing so the new rows can tell which variables
        // were shown before.
        var results = frame.Evaluate().OfType<DebugExpressionExecVariableResult>().ToArray();
        var oldChildren = GetVariableItems(m_root.Children).ToArray();
        var states = m_root.GetExpandStates();

        m_root.Children.Clear();

        // True when the new frame is the one shown last; only in that case does an earlier row
        // with the same id count toward the third VariableItem argument.
        var sameFrame = frame.Reference.References(m_currentFrame.Reference.Uri);
        var hasGlobals = results.Any(v => v.Result.Kind == ExecVariableKind.Global);
        var hasPrivateGlobals = results.Any(v => v.Result.Kind == ExecVariableKind.Global && v.Result.Attributes.HasFlag(ExecVariableAttribute.NonPublic));
        // Counts only non-public locals; these decide whether a private locals header is needed.
        var hasLocals = results.Any(v => v.Result.Kind == ExecVariableKind.Local && v.Result.Attributes.HasFlag(ExecVariableAttribute.NonPublic));
        ExpressionViewItem? globals = null;

        if (hasGlobals)
        {
            globals = ExpressionViewItem.CreateGlobalScope(_globalScopeMarker);
            m_root.Children.Add(globals);
        }

        ExpressionViewItem? privateGlobals = null;

        // A private header under globals requires non-public globals, which are also globals, so
        // globals is set whenever this branch runs.
        if (IncludePrivateScope && hasPrivateGlobals)
        {
            privateGlobals = ExpressionViewItem.CreatePrivateScope(_privateScopeMarker);
            globals!.Children.Add(privateGlobals);
        }

        ExpressionViewItem? privateLocals = null;

        if (IncludePrivateScope && hasLocals)
        {
            privateLocals = ExpressionViewItem.CreatePrivateScope(_privateScopeMarker);
            // Non-public locals get their own private header at the top level, placed after any
            // globals header.
            m_root.Children.Add(privateLocals);
        }

        foreach (var result in results)
        {
            var isModified = frame.HasModifiedResult(result, fromFrame);
            // For example, refreshing the same frame in which a variable with this id was listed
            // passes true; after moving to another frame it passes false.
            var item = new VariableItem(result, isModified, sameFrame && oldChildren.Any(i => i.Variable.Id.Equals(result.Result.Id))) { IncludePrivateScope = IncludePrivateScope };

            // Results of any kind other than Global or Local match no case and are not shown.
            switch (result.Result.Kind)
            {
                case ExecVariableKind.Global:
                    {
                        if (hasGlobals)
                        {
                            // With the private scope off, privateGlobals stays null, so non-public
                            // globals are left out rather than listed under globals.
                            if (hasPrivateGlobals && result.Result.Attributes.HasFlag(ExecVariableAttribute.NonPublic))
                            {
                                privateGlobals?.Children.Add(item);
                            }
                            else
                            {
                                globals!.Children.Add(item);
                            }
                        }
                        else
                        {
                            m_root.Children.Add(item);
                        }
                        break;
                    }
                case ExecVariableKind.Local:
                    {
                        // In the same way, non-public locals are left out when the private scope
                        // is off.
                        if (hasLocals && result.Result.Attributes.HasFlag(ExecVariableAttribute.NonPublic))
                        {
                            privateLocals?.Children.Add(item);
                        }
                        else
                        {
                            m_root.Children.Add(item);
                        }
                        break;
                    }
            }
        }

        // Reapplies the expand states captured before the rebuild onto the new rows.
        SetExpandStatesAsync(states, m_root);
        ReloadData();
    }

    /// <summary>
    /// Walks the rows recursively through the scope headers, so variables nested under globals or
    /// private headers are found as well.
    /// </summary>
    static IEnumerable<VariableItem> GetVariableItems(System.Collections.IEnumerable items)
    {
        foreach (var child in items)
        {
            if (child is VariableItem variable)
            {
                yield return variable;
            }
            else if (child is ExpressionViewItem group)
            {
                foreach (var nested in GetVariableItems(group.Children))
                {
                    yield return nested;
                }
            }
        }
    }
}
