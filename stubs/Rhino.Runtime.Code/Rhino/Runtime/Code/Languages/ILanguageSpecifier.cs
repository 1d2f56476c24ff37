// Stand-in for the host scripting core (Rhino.Runtime.Code): decides the language spec of a script from its location.

namespace Rhino.Runtime.Code.Languages;

public interface ILanguageSpecifier
{
  bool TrySpecify(Uri uri, out LanguageSpec spec);
}
