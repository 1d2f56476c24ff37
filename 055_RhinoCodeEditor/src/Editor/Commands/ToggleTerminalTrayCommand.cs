/*
 * Toggles the terminal tray with the shared tray logic and the base refresh triggers. It also
 * requires active code that can run, so without active code it is disabled.
 */
using Rhino;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
 
using RhinoCodeEditor.Editor.Panels;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.toggleTerminalTray")]
    sealed class ToggleTerminalTrayCommand : ConsoleTrayToggleCommand {
        public ToggleTerminalTrayCommand() : base(ConsoleTray.Terminal) {
            Title = Localization.LocalizeString("Toggle Terminal Tray", 142);
            Description = Localization.LocalizeString("Toggle terminal tray", 143);
        }

        public override void UpdateState(RCE rce) {
            base.UpdateState(rce);

            Enabled = Enabled && (rce.ActiveState.ActiveCode?.Code.CanRun ?? false);
        }
    }
}
