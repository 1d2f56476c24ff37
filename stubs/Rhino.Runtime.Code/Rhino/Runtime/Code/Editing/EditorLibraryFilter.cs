// Stand-in for the host scripting core (Rhino.Runtime.Code): selects the items of an editor library by name and kind.

namespace Rhino.Runtime.Code.Editing;

public sealed class EditorLibraryFilter
{
  public static EditorLibraryFilter Any { get; } = new EditorLibraryFilter(string.Empty, null);

  readonly string m_text;
  readonly EditorLibraryKind[] m_kinds;
  readonly System.Text.RegularExpressions.Regex m_regex;
  readonly EditorLibraryKind? m_kindFlags;
  readonly bool m_caseSensitive;

  public EditorLibraryFilter(string text, IEnumerable<EditorLibraryKind> kinds)
  {
    m_text = text ?? string.Empty;
    m_kinds = kinds?.ToArray();
  }

  /// <summary>Items of <paramref name="kinds"/> whose name holds <paramref name="text"/>.</summary>
  public EditorLibraryFilter(string text, EditorLibraryKind kinds, bool caseSensitive) : this(text, null)
  {
    m_kindFlags = kinds;
    m_caseSensitive = caseSensitive;
  }

  /// <summary>Items of <paramref name="kinds"/> whose name matches <paramref name="regex"/>.</summary>
  public EditorLibraryFilter(System.Text.RegularExpressions.Regex regex, EditorLibraryKind kinds, bool caseSensitive) : this(string.Empty, null)
  {
    m_regex = caseSensitive ? regex : new System.Text.RegularExpressions.Regex(regex.ToString(), regex.Options | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    m_kindFlags = kinds;
    m_caseSensitive = caseSensitive;
  }

  public bool Matches(string name)
  {
    name ??= string.Empty;
    if (m_regex is not null) return m_regex.IsMatch(name);
    return m_text.Length == 0 || name.IndexOf(m_text, m_caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0;
  }

  public bool MatchesKind(EditorLibraryKind kind)
    => m_kindFlags is { } flags ? (flags & kind) != 0 : m_kinds is null || m_kinds.Contains(kind);
}
