// Stand-in for the host scripting core (Rhino.Runtime.Code): the syntax of a language (its keywords).

namespace Rhino.Runtime.Code.Languages;

public sealed class LanguageSyntax
{
  public LanguageSyntax(IEnumerable<string> keywords) { Keywords = keywords.ToArray(); }

  public string[] Keywords { get; }
}
