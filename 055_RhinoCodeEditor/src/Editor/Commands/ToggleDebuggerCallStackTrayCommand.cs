/*
 * Toggles the call stack tray under the debug tray rules. It is always enabled while debugging,
 * and otherwise needs the base tray conditions and debuggable code.
 */
using Rhino;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
 
using RhinoCodeEditor.Editor.Panels;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.toggleCallStackTray")]
    sealed class ToggleDebuggerCallStackTrayCommand : ConsoleDebugTrayToggleCommand {
        public ToggleDebuggerCallStackTrayCommand() : base(ConsoleTray.CallStack) {
            Title = Localization.LocalizeString("Toggle Call Stack Tray", 129);
            Description = Localization.LocalizeString("Toggle call stack tray", 130);
        }
    }
}
