// Stand-in for the host scripting core (Rhino.Runtime.Code): the syntax of a language (its keywords).

namespace Rhino.Runtime.Code.Languages;

public sealed class LanguageSyntax
{
  public LanguageSyntax(IEnumerable<string> keywords) { Keywords = keywords.ToArray(); }

  public string[] Keywords { get; }

  /// <summary>True when <paramref name="name"/> can name a parameter: an identifier that is not a keyword.</summary>
  public bool IsValidParam(string name)
    => !string.IsNullOrEmpty(name)
       && (char.IsLetter(name[0]) || name[0] == '_')
       && name.All(c => char.IsLetterOrDigit(c) || c == '_')
       && !Keywords.Contains(name);
}
