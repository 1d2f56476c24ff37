/*
 * Toggles the variables tray under the debug tray rules. It is always enabled while debugging, and
 * otherwise needs the base tray conditions and debuggable code.
 */
using Rhino;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
 
using RhinoCodeEditor.Editor.Panels;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.toggleVariablesTray")]
    sealed class ToggleDebuggerVariablesTrayCommand : ConsoleDebugTrayToggleCommand {
        public ToggleDebuggerVariablesTrayCommand() : base(ConsoleTray.Variables) {
            Title = Localization.LocalizeString("Toggle Variables Tray", 131);
            Description = Localization.LocalizeString("Toggle variables tray", 132);
        }
    }
}
