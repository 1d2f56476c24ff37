/*
 * Flips whether context locks are shown in the debugger state, and highlights the button while
 * they are shown. Enablement comes from the inherited debug code command.
 */
using System.Threading.Tasks;
 
using Rhino;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution.Debugging;
using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.toggleShowContextLocks")]
    sealed class ToggleLockingContextsCommand : WithDebugCodeCommand {
        public ToggleLockingContextsCommand() {
            Title = Localization.LocalizeString("Toggle Follow Locks", 735);
            Description = Localization.LocalizeString("Toggle locks that allow following specific runs in debugger", 736);
        }


        public override Task ExecuteWith(RCE rce) {
            rce.ActiveState.ShowContextLocks = !rce.ActiveState.ShowContextLocks;

            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce) {
            base.UpdateState(rce);

            // Highlighted is set on each state update, so it also follows changes made elsewhere.
            Highlighted = rce.ActiveState.ShowContextLocks;
        }
    }
}
