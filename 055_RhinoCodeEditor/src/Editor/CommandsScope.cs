/*
 * Scope flags for commands: Any sets the low eight bits (0xFF) and None sets none.
 */
namespace RhinoCodeEditor.Editor;

[Flags]
enum CommandsScope : ulong
{
    None = 0x0,
    Any = 0xFF
}
