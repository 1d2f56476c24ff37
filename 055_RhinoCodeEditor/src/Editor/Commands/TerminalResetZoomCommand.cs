/*
 * Resets the terminal text zoom. Unlike the other terminal commands, it refreshes only on active
 * code changes and not on general state changes. Execution adds no checks and calls the terminal
 * directly.
 */
using System.Threading.Tasks;
 
using Rhino;
using Rhino.UI;

using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.resetTerminalZoom")]
    sealed class TerminalResetZoomCommand : WithCodeCommand {
        public TerminalResetZoomCommand() {
            Title = Localization.LocalizeString("Reset Terminal Zoom", 598);
            Description = Localization.LocalizeString("Resets terminal text zoom back to default", 599);
        }


        public override StateScope StateScope { get; protected set; } = StateScope.ActiveCodeChange;


        public override Task ExecuteWith(RCE rce) {
            rce.Console.Terminal.ResetZoom();
            return Task.CompletedTask;
        }
    }
}
