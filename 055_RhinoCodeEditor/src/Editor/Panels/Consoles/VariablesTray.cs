/*
 * Variables tray showing a debugger frame's variables, with collapse and private-scope buttons
 * inserted at index 0 of the header's left tray.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.UI;
using RhinoCodeEditor.Debugger.Views;
using RhinoCodeEditor.Editor.Commands;
using LH=Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Panels.Consoles;

internal sealed class VariablesTray : BaseConsoleDebuggerTray<VariablesView>
{
    public VariablesTray(ICommands cmds, CodeEditorLaunchOptions options) : base(cmds, LH.LocalizeString("Variables", 394), options)
    {
        m_header.LeftTray.InsertSeparatorToTray(0, true);
        m_header.LeftTray.InsertToTray(0, cmds.Find<CollapseVariablesTrayCommand>().CreateButton(), false);
        m_header.LeftTray.InsertToTray(0, cmds.Find<TogglePrivateScopeVariablesCommand>().CreateButton(), false);
    }
    
    /// <summary>
    /// Skips ViewRun, so the context label does not change.
    /// </summary>
    public void View(Code code, bool includePrivateScope) => m_view.View(code, includePrivateScope);
    
    public void View(Code code, ExecFrame frame)
    {
        // Labels the tray with this frame's context, not the current frame's.
        ViewRun(frame.ContextId);
        DebugView.ViewFrame(code, code.DebugControls, frame);
    }
}
