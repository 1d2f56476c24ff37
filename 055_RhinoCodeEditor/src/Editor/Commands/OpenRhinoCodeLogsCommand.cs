/*
 * Opens the logger window for the editor, bound to Ctrl+Alt+L, and dismisses the active
 * notification.
 */
using System.Threading.Tasks;
 
using Rhino;
using Rhino.UI;

using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.openRhinoCodeLogs", shortcut: Eto.Forms.Keys.Control | Eto.Forms.Keys.Alt | Eto.Forms.Keys.L)]
    sealed class OpenRhinoCodeLogsCommand : WithEditorReadyCommand {
        public OpenRhinoCodeLogsCommand() {
            Title = Localization.LocalizeString("Open Logger", 226);
            Description = Localization.LocalizeString("Open Script Editor logger window", 227);
        }


        public override Task ExecuteWith(RCE rce) {
            Logger.RCL.Open(rce);
            // Opening the logger also dismisses the active notification, so one action covers
            // both.
            rce.ActiveState.DismissNotification();
            return Task.CompletedTask;
        }
    }
}
