// Stand-in for the host scripting core (Rhino.Runtime.Code): kinds of variables a traced run shows.

namespace Rhino.Runtime.Code.Execution;

public enum ExecSlotKind
{
  Local,
  Global,
  Attribute,
  Roslyn,
  Frame,
  Module,
  Member,
  Property,
  Item,
}
