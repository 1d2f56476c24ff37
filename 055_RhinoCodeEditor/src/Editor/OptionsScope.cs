/*
 * Option scope flags: three single-bit groups (1, 2, 4), all inside Any (0xFF); None is zero.
 */
namespace RhinoCodeEditor.Editor;

[Flags]
enum OptionsScope : ulong
{
    None = 0x0,
    Any = 0xFF,
    EditingOptions = 0x0000_0000_0000_0001,
    EditorOptions = 0x0000_0000_0000_0002,
    LayoutOptions = 0x0000_0000_0000_0004,
}
