/*
 * The two placements, Top and Bottom, for a control board's progress display; Top is the zero
 * default.
 */
namespace RhinoCodeEditor.Components;

public enum ControlBoardProgressLocation
{
    Top,
    Bottom
}
