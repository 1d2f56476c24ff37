// Stand-in for the host scripting core (Rhino.Runtime.Code): specifies a language when a line of a script's text
// matches a pattern (such as the root archive element of a node editor document).
using System.Text.RegularExpressions;

namespace Rhino.Runtime.Code.Languages;

public sealed class TextLineLanguageSpecifier : ILanguageSpecifier
{
  readonly Regex m_pattern;
  readonly LanguageSpec m_spec;

  public TextLineLanguageSpecifier(Regex pattern, LanguageSpec spec)
  {
    m_pattern = pattern;
    m_spec = spec;
  }

  public string Description => $"Text matching {m_pattern}";

  public bool Passes(Uri uri) => TrySpecify(uri, out _);

  public bool TrySpecify(Uri uri, out LanguageSpec spec)
  {
    spec = null;
    if (uri is null || !uri.IsAbsoluteUri || !uri.IsFile || !File.Exists(uri.LocalPath))
      return false;
    foreach (var line in File.ReadLines(uri.LocalPath))
    {
      if (m_pattern.IsMatch(line))
      {
        spec = m_spec;
        return true;
      }
    }
    return false;
  }
}
