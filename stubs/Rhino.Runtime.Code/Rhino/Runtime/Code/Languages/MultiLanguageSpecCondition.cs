// Stand-in for the host scripting core (Rhino.Runtime.Code): how the specs of a MultiLanguageSpec combine.

namespace Rhino.Runtime.Code.Languages;

public enum MultiLanguageSpecCondition
{
  Or,
  And,
}
