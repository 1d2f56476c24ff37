/*
 * Enumerations for a control board: its placement, how its tray is shown, and the tray's side.
 */
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Components;

public enum ControlBoardLocation
{
  Top,
  Bottom
}

public enum ControlBoardTrayStyle
{
  Default,
  TextOnMessage,
  Hidden
}

public enum ControlBoardTraySide
{
  Left,
  Right
}
