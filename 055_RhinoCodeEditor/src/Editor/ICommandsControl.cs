/*
 * A control that declares a CommandsScope and refreshes its commands from an RCE.
 */
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor;

interface ICommandsControl
{
    CommandsScope CommandScope { get; }
    void UpdateCommands(RCE rce);
}
