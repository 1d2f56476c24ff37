 
/*
 * Toggles the breakpoints tray through the shared tray logic and also requires the active code's
 * language to support tracing. It keeps the base tray refresh triggers, without breakpoint
 * changes.
 */
using Rhino;
using Rhino.UI;
using Rhino.Runtime.Code;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Panels;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.toggleBreakpointsTray")]
    sealed class ToggleDebuggerBreakpointsTrayCommand : ConsoleTrayToggleCommand {
        public ToggleDebuggerBreakpointsTrayCommand() : base(ConsoleTray.Breakpoints) {
            Title = Localization.LocalizeString("Toggle Breakpoints Tray", 127);
            Description = Localization.LocalizeString("Toggle breakpoints tray", 128);
        }

        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveConsoleChanged | StateScope.PreviewChanged;


        public override void UpdateState(RCE rce) {
            base.UpdateState(rce);

            // No active code fails the pattern, which disables the command.
            Enabled = Enabled && rce.ActiveState.ActiveCode?.Code is Code code && code.Language.Capabilities.CanTrace;
        }
    }
}
