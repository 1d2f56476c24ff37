// Stand-in for the host scripting core (Rhino.Runtime.Code): what a language load is doing.

namespace Rhino.Runtime.Code.Languages;

public enum LanguageLoadPhase
{
  Loading,
  Syntaxes,
}
