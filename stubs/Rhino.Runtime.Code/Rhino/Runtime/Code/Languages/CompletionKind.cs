// Stand-in for the host scripting core (Rhino.Runtime.Code): kinds of completion items.

namespace Rhino.Runtime.Code.Languages;

public enum CompletionKind
{
  Class,
  Constant,
  Constructor,
  Enum,
  EnumMember,
  Event,
  Field,
  Function,
  Interface,
  Keyword,
  Method,
  Module,
  Namespace,
  Operator,
  Property,
  Snippet,
  Struct,
  Type,
  TypeParameter,
  Value,
  Variable,
}
