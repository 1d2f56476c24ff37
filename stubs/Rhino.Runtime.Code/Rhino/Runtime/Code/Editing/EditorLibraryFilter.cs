// Stand-in for the host scripting core (Rhino.Runtime.Code): selects the items of an editor library by name and kind.

namespace Rhino.Runtime.Code.Editing;

public sealed class EditorLibraryFilter
{
  public static EditorLibraryFilter Any { get; } = new EditorLibraryFilter(string.Empty, null);

  readonly string m_text;
  readonly EditorLibraryKind[] m_kinds;

  public EditorLibraryFilter(string text, IEnumerable<EditorLibraryKind> kinds)
  {
    m_text = text ?? string.Empty;
    m_kinds = kinds?.ToArray();
  }

  public bool Matches(string name) => m_text.Length == 0 || (name ?? string.Empty).IndexOf(m_text, StringComparison.OrdinalIgnoreCase) >= 0;

  public bool MatchesKind(EditorLibraryKind kind) => m_kinds is null || m_kinds.Contains(kind);
}
