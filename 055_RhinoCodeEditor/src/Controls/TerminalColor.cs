namespace RhinoCodeEditor.Controls
{
  /// <summary>
  /// The 16 basic terminal colours, numbered as the ANSI colour codes (30-37 and 90-97) count them.
  /// </summary>
  internal enum TerminalColor
  {
    Black,
    Red,
    Green,
    Yellow,
    Blue,
    Magenta,
    Cyan,
    White,
    BrightBlack,
    BrightRed,
    BrightGreen,
    BrightYellow,
    BrightBlue,
    BrightMagenta,
    BrightCyan,
    BrightWhite
  }
}
