// Stand-in for the host scripting core (Rhino.Runtime.Code): kinds of editor library items (library, function...) and of the libraries they come from (user, main editor...), as flags so a filter can take several.

namespace Rhino.Runtime.Code.Editing;

[Flags]
public enum EditorLibraryKind
{
  Library = 1 << 0,
  LibraryRoot = 1 << 1,
  DocLink = 1 << 2,
  Function = 1 << 3,
  Method = 1 << 4,
  Property = 1 << 5,

  User = 1 << 8,
  Mini = 1 << 9,
  Main = 1 << 10,
  Internal = 1 << 11,
  Package = 1 << 12,
  Support = 1 << 13,
  Common = 1 << 14,

  All = ~0,
}
