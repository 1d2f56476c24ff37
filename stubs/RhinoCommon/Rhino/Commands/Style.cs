// Stand-in for the host SDK: Rhino.Commands.Style, command style flags.
using System;

namespace Rhino.Commands
{
  [Flags]
  public enum Style
  {
    None = 0,
    Hidden = 1,
    ScriptRunner = 2,
    Transparent = 4,
    DoNotRepeat = 8,
    NotUndoable = 16
  }
}
