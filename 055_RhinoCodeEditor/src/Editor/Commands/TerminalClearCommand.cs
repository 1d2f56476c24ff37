/*
 * Resets the console terminal for the Clear Terminal command. It uses the inherited code command
 * enablement and refreshes on state or active code changes.
 */
using System.Threading.Tasks;
 
using Eto.Forms;

using Rhino;
using Rhino.UI;

using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.clearTerminal")]
    sealed class TerminalClearCommand : WithCodeCommand {
        public TerminalClearCommand() {
            Title = Localization.LocalizeString("Clear Terminal", 136);
            Description = Localization.LocalizeString("Clears terminal contents", 137);
        }


        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange;


        /// <summary>
        /// Execution adds no checks and relies on the inherited UpdateState.
        /// </summary>
        public override Task ExecuteWith(RCE rce) {
            rce.Console.ResetTerminal();
            return Task.CompletedTask;
        }
    }
}
