/*
 * Declares an editor command, marked deactivated and bound to no shortcut key, whose execution
 * returns an already completed task and does nothing.
 */
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Debugging;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Debugging;
using Rhino.Runtime.Code.Scripting;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

[DeactivatedCommand]
[CommandId("editor.newFuncBreakpoint", Keys.None, true, true)]
sealed class AddFunctionBreakpointCommand : WithDebugCodeCommand
{
    public override Task ExecuteWith(RCE rce) => Task.CompletedTask;
}
