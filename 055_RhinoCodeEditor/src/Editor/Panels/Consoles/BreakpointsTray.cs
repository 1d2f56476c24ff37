/*
 * Console tray for the breakpoint list, built without the context marker label. Its buttons are
 * each inserted at index 0 of the header's left tray, so they end up in reverse order of
 * insertion. ViewRun is emptied, so debug notifications never change the context label.
 */
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.UI;
using RhinoCodeEditor.Debugger.Views;
using RhinoCodeEditor.Editor.Commands;
using LH=Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Panels.Consoles;

internal sealed class BreakpointsTray : BaseConsoleDebuggerTray<BreakpointsView>
{
    public BreakpointsTray(ICommands cmds, CodeEditorLaunchOptions options) : base(cmds, LH.LocalizeString("Breakpoints", 389), options, false)
    {
        m_header.LeftTray.InsertSeparatorToTray(0, true);
        m_header.LeftTray.InsertToTray(0, cmds.Find<TogglePauseOnExceptionPolicyCommand>().CreateButton(), false);
        m_header.LeftTray.InsertSeparatorToTray(0, true);
        m_header.LeftTray.InsertToTray(0, cmds.Find<ClearBreakpointsCommand>().CreateButton(), false);
        m_header.LeftTray.InsertToTray(0, cmds.Find<ToggleBreakpointsCommand>().CreateButton(), false);
        m_header.LeftTray.InsertToTray(0, cmds.Find<ToggleSelectedBreakpointsCommand>().CreateButton(), false);
    }

    protected override void ViewRun(IDebugControls controls) {}
}
