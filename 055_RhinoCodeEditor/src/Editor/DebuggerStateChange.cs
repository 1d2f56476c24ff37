/*
 * The kinds of debugger transition; NoChange is the zero default.
 */
namespace RhinoCodeEditor.Editor;

enum DebuggerStateChange
{
    NoChange,
    Attached,
    Changed,
    Paused,
    Detached,
    Reset
}
