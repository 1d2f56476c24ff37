/*
 * Toggles whether script output is captured on every print, a flag stored in the editor options,
 * and highlights the button from that flag. The toggle is disabled while the active code has
 * breakpoints that break. It refreshes on state, code, preview and breakpoint changes.
 */
using System.Linq;
using System.Threading.Tasks;
 

using Rhino;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution.Debugging;

using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.captureStdoutLineByLine")]
    sealed class TerminalToggleCaptureLineByLineCommand : WithCodeCommand {
        public TerminalToggleCaptureLineByLineCommand() {
            Title = Localization.LocalizeString("Capture Outputs Line By Line", 688);
            Description = Localization.LocalizeString("Enable or disable capturing output on every print statement. This is slower but good for reporting progress in script.", 699);
        }


        public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.EditorOptions;

        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange | StateScope.PreviewChanged | StateScope.CodeDebuggerBreakpointsChange;


        public override Task ExecuteWith(RCE rce) {
            rce.ActiveOptions.CaptureOutputLineByLine = !rce.ActiveOptions.CaptureOutputLineByLine;
            // Refreshing the options right away updates the highlight without waiting for an
            // options change notification.
            UpdateOptions(rce);
            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce) {
            base.UpdateState(rce);

            if(rce.ActiveState.ActiveCode?.Code is Code code && code.HasDebugControls) { 
                // This replaces the base result entirely. With debug controls and no breaking
                // breakpoints, the command is enabled even if the base rules disabled it.
                Enabled = !code.DebugControls.Breakpoints.WhereBreaks(code).Any();
            }
        }

        public override void UpdateOptions(RCE rce) {
            Highlighted = rce.ActiveOptions.CaptureOutputLineByLine;
        }
    }
}
