// Stand-in for the host scripting core (Rhino.Runtime.Code): attributes of an editor library item.

namespace Rhino.Runtime.Code.Editing;

[Flags]
public enum EditorLibraryAttribute
{
  None = 0,
  Static = 1,
}
