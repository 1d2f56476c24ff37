// Stand-in for the host scripting core (Rhino.Runtime.Code): which events a library raises.

namespace Rhino.Runtime.Code.Languages;

[Flags]
public enum LibraryEventFilter
{
  None = 0,
  ClearEvents = 1,
  /// <summary>Raise events for changes of codes.</summary>
  Codes = 2,
  /// <summary>Raise events after a change is done (not while it is made).</summary>
  AfterChange = 4,
}
