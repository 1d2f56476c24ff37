// Stand-in for the host scripting core (Rhino.Runtime.Code): a text search and what its matches are replaced with.
using System.Text.RegularExpressions;

namespace Rhino.Runtime.Code.Text;

public class TextSearchReplaceCriteria : TextSearchCriteria
{
  /// <summary>No search term: matches and replaces nothing.</summary>
  public static new TextSearchReplaceCriteria None { get; } = new TextSearchReplaceCriteria();

  protected TextSearchReplaceCriteria() { }

  public TextSearchReplaceCriteria(string searchTerm, string replaceTerm, bool isCaseSensitive)
    : base(searchTerm, isCaseSensitive)
  {
    ReplaceTerm = replaceTerm ?? string.Empty;
  }

  public TextSearchReplaceCriteria(Regex regex, string replaceTerm, bool isCaseSensitive)
    : base(regex, isCaseSensitive)
  {
    ReplaceTerm = replaceTerm ?? string.Empty;
  }

  public string ReplaceTerm { get; protected set; } = string.Empty;

  public bool HasReplaceTerm => !string.IsNullOrEmpty(ReplaceTerm);

  public virtual bool TryReplace(string text, TextSearchMatch match, out string xformed) => TryReplace(this, text, match, out xformed);

  /// <summary>
  /// Replaces the text of <paramref name="match"/> with the replace term (a pattern's groups are
  /// substituted); false when the text there is no longer what was matched.
  /// </summary>
  public static bool TryReplace(TextSearchReplaceCriteria criteria, string text, TextSearchMatch match, out string xformed)
  {
    xformed = text;
    if (text is null || match is null || criteria is null || !criteria.TryGetRegex(out var regex))
      return false;
    if (match.Index < 0 || match.Index + match.Length > text.Length)
      return false;

    var found = regex.Match(text, match.Index);
    if (!found.Success || found.Index != match.Index || found.Length != match.Length)
      return false;

    var replacement = criteria.IsRegex ? found.Result(criteria.ReplaceTerm) : criteria.ReplaceTerm;
    xformed = text.Substring(0, match.Index) + replacement + text.Substring(match.Index + match.Length);
    return true;
  }

  public override bool Equals(ITextSearchCriteria other)
    => base.Equals(other) && (other is not TextSearchReplaceCriteria replace || ReplaceTerm == replace.ReplaceTerm);

  public override bool Equals(object obj) => base.Equals(obj);
  public override int GetHashCode() => base.GetHashCode();

  public override void Read(IReader reader)
  {
    base.Read(reader);
    if (reader.TryReadString("replaceTerm", out var replace)) ReplaceTerm = replace;
  }

  public override void Write(IWriter writer)
  {
    base.Write(writer);
    writer.WriteString("replaceTerm", ReplaceTerm);
  }
}
