/*
 * Copies the terminal's contents to the clipboard. Enablement comes from the inherited code
 * command rules and refreshes on state or active code changes.
 */
using System.Threading.Tasks;
 
using Rhino;
using Rhino.UI;

using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.copyTerminal")]
    sealed class TerminalCopyContentsCommand : WithCodeCommand {
        public TerminalCopyContentsCommand() {
            Title = Localization.LocalizeString("Copy to Clipboard", 138);
            Description = Localization.LocalizeString("Copy terminal contents to clipboard", 139);
        }


        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange;


        public override Task ExecuteWith(RCE rce) {
            // The terminal performs the copy itself, and the command adds no checks of its own.
            rce.Console.Terminal.CopyContents();
            return Task.CompletedTask;
        }
    }
}
