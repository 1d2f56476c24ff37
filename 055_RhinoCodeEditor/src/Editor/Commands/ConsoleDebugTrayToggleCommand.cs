/*
 * Adds a debugging condition to the shared console tray toggle, and also refreshes when debugger
 * breakpoints change.
 */
using Rhino.Runtime.Code;
using RhinoCodeEditor.Editor.Panels;


namespace RhinoCodeEditor.Editor.Commands {
    abstract class ConsoleDebugTrayToggleCommand : ConsoleTrayToggleCommand {
        public ConsoleDebugTrayToggleCommand(ConsoleTray tray) : base (tray) { }


        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveConsoleChanged | StateScope.PreviewChanged | StateScope.CodeDebuggerBreakpointsChange;

        
        public override void UpdateState(RCE rce) {
            base.UpdateState(rce);

            // Debugging overrides the base result, so the tray is enabled even if the base rules
            // disabled it.
            if(rce.ActiveState.CurrentState == EditorState.DebuggingCode) {
                Enabled = true;
                return;
            }

            // Outside debugging, no active code counts as not debuggable.
            Enabled = Enabled && (rce.ActiveState.ActiveCode?.Code.CanDebug ?? false);
        }
    }
}
