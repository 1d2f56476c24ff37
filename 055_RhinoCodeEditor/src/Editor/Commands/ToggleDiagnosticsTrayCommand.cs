/*
 * Toggles the problems (diagnostics) tray with the shared tray logic and no extra conditions. It
 * has a Ctrl+Shift+P shortcut and is marked for a submenu.
 */
using Eto.Forms;

using Rhino;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
 
using RhinoCodeEditor.Editor.Panels;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.toggleDiagnosticsTray",
                    shortcut: Keys.Control | Keys.Shift | Keys.P,
                    forSubmenu: true)]
    sealed class ToggleDiagnosticsTrayCommand : ConsoleTrayToggleCommand {
        public ToggleDiagnosticsTrayCommand() : base(ConsoleTray.Diagnostics) {
            Title = Localization.LocalizeString("Toggle Problems Tray", 140);
            Description = Localization.LocalizeString("Toggle problems tray", 141);
        }
    }
}
