/*
 * Holds the show and hide logic for one console tray, shared by the tray toggle commands. Execute
 * with arguments wraps base.Execute in an ArgsProvider scope, and ExecuteWith reads those
 * Arguments to force a show or hide instead of flipping visibility. UpdateState and UpdateOptions
 * recompute Enabled and Highlighted from the editor state and options.
 */
using System.Threading.Tasks;

using Rhino;
using RhinoCodeEditor.Editor.Panels;


namespace RhinoCodeEditor.Editor.Commands {
    abstract class ConsoleTrayToggleCommand : BaseCommand, ICommandWithArgs<EditorLayoutToggleArgs> {
        public ConsoleTrayToggleCommand(ConsoleTray tray) {
            Tray = tray;
        }


        EditorLayoutToggleArgs? ICommandWithArgs<EditorLayoutToggleArgs>.Arguments { get; set; }


        public void Execute(EditorLayoutToggleArgs args) {
            using(new ArgsProvider<EditorLayoutToggleArgs>(this, args)) {
                base.Execute();
            }
        }


        public ConsoleTray Tray { get; }


        public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.Any;

        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveConsoleChanged | StateScope.PreviewChanged;
        

        public override Task ExecuteWith(RCE rce) {
            // By default the command flips console visibility, and a Show argument replaces that
            // choice.
            var show = !rce.ActiveOptions.ShowConsole;

            if(((ICommandWithArgs<EditorLayoutToggleArgs>)this).Arguments?.Show is bool shw) {
                show = shw;
            }

            // If another tray is active and the console is hidden, the console is made visible. If
            // the console is already visible, it stays shown whatever show says, so only the tray
            // that is already active can hide it.
            if(rce.ActiveState.ActiveConsole != Tray) { 
                if(!rce.ActiveOptions.ShowConsole) { 
                    rce.ActiveOptions.ShowConsole = true;
                }
            } else {
                rce.ActiveOptions.ShowConsole = show;
            }

            // The tray becomes active in every branch, even when the console ends up hidden.
            rce.ActiveState.ActiveConsole = Tray;
            return Task.CompletedTask;
        }


        public override void UpdateOptions(RCE rce) {
            Highlighted = Tray == rce.Console.ActiveTray && rce.ActiveOptions.ShowConsole;
        }

        public override void UpdateState(RCE rce) {
            var state = rce.ActiveState;
            var change = state.CurrentChange;
            var current_state = state.CurrentState;

            if(current_state == EditorState.Unavailable ||
               current_state == EditorState.Ready) {
                Enabled = false;
            } else {
                // Outside Unavailable and Ready, a tray is usable only with code open and no
                // preview showing.
                Enabled = !state.HasPreview && state.HasCode;
            }

            if(change.ActiveConsoleChanged) {
                Highlighted = Tray == state.ActiveConsole && rce.ActiveOptions.ShowConsole;
            } else {
                Highlighted = Tray == rce.Console.ActiveTray && rce.ActiveOptions.ShowConsole;
            }
        }
    }
}
