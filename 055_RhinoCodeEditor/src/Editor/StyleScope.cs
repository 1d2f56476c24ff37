/*
 * Style scope flags: Theme, Window and ControlBoard are single bits (1, 2, 4) inside Any (0xFF).
 */
namespace RhinoCodeEditor.Editor;

[Flags]
enum StyleScope : ulong
{
    None = 0x0,
    Any = 0xFF,
    Theme = 0x0000_0000_0000_0001,
    Window = 0x0000_0000_0000_0002,
    ControlBoard = 0x0000_0000_0000_0004
}
