/*
 * The three styles a progress control can ask its board's tray to take.
 */
namespace RhinoCodeEditor.Controls
{
    internal enum ControlBoardProgressTrayStyle
    {
        Default,
        TextOnMessage,
        Hidden
    }
}
