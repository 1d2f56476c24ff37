/*
 * Watch tray for watch expressions. Four buttons and two separators are inserted at index 0 of the
 * header's left tray, so they read in reverse order of insertion.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.UI;
using RhinoCodeEditor.Debugger.Views;
using RhinoCodeEditor.Editor.Commands;
using LH=Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Panels.Consoles;

internal sealed class VariableWatchTray : BaseConsoleDebuggerTray<VariableWatchView>
{
    public VariableWatchTray(ICommands cmds, CodeEditorLaunchOptions options) : base(cmds, LH.LocalizeString("Watch", 395), options)
    {
        m_header.LeftTray.InsertSeparatorToTray(0, true);
        m_header.LeftTray.InsertToTray(0, cmds.Find<ClearWatchExpressionsItem>().CreateButton(), false);
        m_header.LeftTray.InsertToTray(0, cmds.Find<AddWatchExpressionCommand>().CreateButton(), false);
        m_header.LeftTray.InsertSeparatorToTray(0, true);
        m_header.LeftTray.InsertToTray(0, cmds.Find<CollapseWatchTrayCommand>().CreateButton(), false);
        m_header.LeftTray.InsertToTray(0, cmds.Find<TogglePrivateScopeVariablesCommand>().CreateButton(), false);
    }
    
    /// <summary>
    /// Goes straight to the view without ViewRun, so the context label is left as it was.
    /// </summary>
    public void View(Code code, bool includePrivateScope) => m_view.View(code, includePrivateScope);
    
    public void View(Code code, ExecFrame frame)
    {
        // Labels the tray with the given frame's context rather than the current frame's, then
        // shows that frame.
        ViewRun(frame.ContextId);
        DebugView.ViewFrame(code, code.DebugControls, frame);
    }
}
