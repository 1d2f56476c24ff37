// Stand-in for the host scripting core (Rhino.Runtime.Code): what a text search looks for (a term or a pattern, and whether case matters), and the search itself.
using System.Text.RegularExpressions;

namespace Rhino.Runtime.Code.Text;

public class TextSearchCriteria : ITextSearchCriteria, ISerializable
{
  /// <summary>No search term: matches nothing.</summary>
  public static TextSearchCriteria None { get; } = new TextSearchCriteria();

  protected TextSearchCriteria() { }

  public TextSearchCriteria(string searchTerm, bool isCaseSensitive)
  {
    SearchTerm = searchTerm ?? string.Empty;
    IsCaseSensitive = isCaseSensitive;
  }

  public TextSearchCriteria(Regex regex, bool isCaseSensitive)
  {
    SearchTerm = regex.ToString();
    IsRegex = true;
    IsCaseSensitive = isCaseSensitive;
  }

  public string SearchTerm { get; protected set; } = string.Empty;

  /// <summary>True when there is a (non-blank) search term.</summary>
  public bool HasSearchTerm => !string.IsNullOrWhiteSpace(SearchTerm);
  public bool IsRegex { get; protected set; }
  public bool IsCaseSensitive { get; protected set; }

  public virtual bool Matches(string text) => Matches(this, text);
  public virtual IEnumerable<TextSearchMatch> GetMatches(string text) => GetMatches(this, this, text);

  public static bool Matches(TextSearchCriteria criteria, string text) => GetMatches(criteria, criteria, text).Any();

  public static IEnumerable<TextSearchMatch> GetMatches(TextSearchCriteria criteria, string text) => GetMatches(criteria, criteria, text);

  /// <summary>The matches of <paramref name="criteria"/> in <paramref name="text"/>, told as found with <paramref name="source"/>.</summary>
  public static IEnumerable<TextSearchMatch> GetMatches(ITextSearchCriteria source, TextSearchCriteria criteria, string text)
  {
    if (string.IsNullOrEmpty(text) || criteria is null || !criteria.TryGetRegex(out var regex))
      yield break;

    foreach (Match match in regex.Matches(text))
    {
      if (match.Length == 0)
        continue;
      text.TryGetPosition(match.Index, out var start);
      text.TryGetPosition(match.Index + match.Length, out var end);
      yield return new TextSearchMatch(source, new TextRange(start.LineNumber, start.ColumnNumber, end.LineNumber, end.ColumnNumber), match.Index, match.Length, match.Value);
    }
  }

  /// <summary>The search as a regular expression; false when there is no term or the pattern does not parse.</summary>
  protected internal bool TryGetRegex(out Regex regex)
  {
    regex = null;
    if (string.IsNullOrEmpty(SearchTerm))
      return false;

    var options = RegexOptions.Multiline | (IsCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
    try
    {
      regex = new Regex(IsRegex ? SearchTerm : Regex.Escape(SearchTerm), options);
      return true;
    }
    catch (ArgumentException)
    {
      return false;
    }
  }

  public virtual bool Equals(ITextSearchCriteria other)
    => other is not null
    && SearchTerm == other.SearchTerm
    && IsRegex == other.IsRegex
    && IsCaseSensitive == other.IsCaseSensitive;

  public override bool Equals(object obj) => obj is ITextSearchCriteria other && Equals(other);
  public override int GetHashCode() => (SearchTerm, IsRegex, IsCaseSensitive).GetHashCode();

  public virtual void Read(IReader reader)
  {
    if (reader.TryReadString("searchTerm", out var term)) SearchTerm = term;
    if (reader.TryReadBoolean("isRegex", out var isRegex)) IsRegex = isRegex;
    if (reader.TryReadBoolean("isCaseSensitive", out var isCaseSensitive)) IsCaseSensitive = isCaseSensitive;
  }

  public virtual void Write(IWriter writer)
  {
    writer.WriteString("searchTerm", SearchTerm);
    writer.WriteBoolean("isRegex", IsRegex);
    writer.WriteBoolean("isCaseSensitive", IsCaseSensitive);
  }
}
