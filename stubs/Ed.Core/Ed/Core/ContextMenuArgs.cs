// Stand-in for the Ed (Monaco) editor control's context-menu request (Ed.Core): the selected range
// (1-based lines and characters) and where the menu opens.
using System;

namespace Ed.Core
{
  public class ContextMenuArgs : EventArgs
  {
    public int StartLine { get; set; }
    public int StartCharacter { get; set; }
    public int EndLine { get; set; }
    public int EndCharacter { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
  }
}
