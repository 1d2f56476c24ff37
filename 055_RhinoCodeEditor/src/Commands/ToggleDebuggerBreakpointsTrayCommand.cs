/*
 * Toggles the breakpoints console tray. It allows toggling only when the base command permits it
 * and the open codes can trace, and it re-evaluates that whenever CanTrace changes.
 */
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.toggleBreakpointsTray")]
public class ToggleDebuggerBreakpointsTrayCommand : ConsoleTrayToggleCommand<IEditor>
{
    public ToggleDebuggerBreakpointsTrayCommand() : base(ConsoleTray.Breakpoints)
    {
        Title = Localization.LocalizeString("Toggle Breakpoints Tray", 127);
        Description = Localization.LocalizeString("Toggle breakpoints tray", 128);
    }

    public override void Bind(IEditor editor)
    {
        base.Bind(editor);
        // Adds a CanTrace subscription on top of the base bindings so the tray is enabled or
        // disabled as tracing support changes.
        Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.CanTrace));
    }

    protected override void OnModelChanged()
    {
        base.OnModelChanged();
        // Runs after the base handler and ANDs CanTrace onto its result, so it can only narrow
        // what the base allows.
        CanExecute = CanExecute && m_editor.Codes.CanTrace;
    }
}
