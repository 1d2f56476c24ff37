/*
 * Toggles the watch tray under the debug tray rules. It is always enabled while debugging, and
 * otherwise needs the base tray conditions and debuggable code.
 */
using Rhino;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
 
using RhinoCodeEditor.Editor.Panels;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.toggleVariableWatchTray")]
    sealed class ToggleDebuggerVariableWatchTrayCommand : ConsoleDebugTrayToggleCommand {
        public ToggleDebuggerVariableWatchTrayCommand() : base(ConsoleTray.Watch) {
            Title = Localization.LocalizeString("Toggle Watch Tray", 133);
            Description = Localization.LocalizeString("Toggle watch tray", 135);
        }
    }
}
