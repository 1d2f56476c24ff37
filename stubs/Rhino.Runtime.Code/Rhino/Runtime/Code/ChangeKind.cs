// Stand-in for the host scripting core (Rhino.Runtime.Code): what happened to an item of a collection.

namespace Rhino.Runtime.Code;

public enum ChangeKind
{
  Add,
  Remove,
}
