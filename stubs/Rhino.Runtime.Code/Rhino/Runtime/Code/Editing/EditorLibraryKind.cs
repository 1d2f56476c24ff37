// Stand-in for the host scripting core (Rhino.Runtime.Code): kinds of items of an editor library (the browser of a language's modules).

namespace Rhino.Runtime.Code.Editing;

public enum EditorLibraryKind
{
  Library,
  LibraryRoot,
  DocLink,
  Function,
  Method,
  Property,
}
