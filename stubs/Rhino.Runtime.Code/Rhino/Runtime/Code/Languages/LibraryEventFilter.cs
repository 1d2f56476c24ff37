// Stand-in for the host scripting core (Rhino.Runtime.Code): which events a library raises.

namespace Rhino.Runtime.Code.Languages;

[Flags]
public enum LibraryEventFilter
{
  None = 0,
  ClearEvents = 1,
}
