/*
 * Shows or hides the whole console by flipping the ShowConsole option, and highlights the button
 * while the console is shown. Highlighting follows layout option changes, and enablement follows
 * state and active code changes.
 */
using System.Threading.Tasks;
 
using Rhino;
using Rhino.UI;

using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.toggleConsole")]
    sealed class ToggleConsoleCommand : BaseCommand {
        public ToggleConsoleCommand() {
            Title = Localization.LocalizeString("Toggle Console", 134);
            Description = Localization.LocalizeString("Toggle console tray", 126);
        }


        public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.LayoutOptions;

        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange;


        public override Task ExecuteWith(RCE rce) {
            rce.ActiveOptions.ShowConsole = !rce.ActiveOptions.ShowConsole;
            return Task.CompletedTask;
        }


        public override void UpdateOptions(RCE rce) {
            Highlighted = rce.ActiveOptions.ShowConsole;
        }

        public override void UpdateState(RCE rce) {
            var state = rce.ActiveState.CurrentState;

            // The console cannot be toggled while the editor is unavailable or ready, and every
            // other state needs open code. Unlike the tray toggles, this ignores previews.
            if(state == EditorState.Unavailable ||
                state == EditorState.Ready) { 
                Enabled = false;
                return;
            }

            Enabled = rce.ActiveState.HasCode;
        }
    }
}
