// Stand-in for the host scripting core (Rhino.Runtime.Code): a match of a text search: where it is in the text and what it matched.

namespace Rhino.Runtime.Code.Text;

public class TextSearchMatch
{
  public TextSearchMatch(ITextSearchCriteria criteria, TextRange range, int index, int length, string text)
  {
    Criteria = criteria;
    Range = range;
    Index = index;
    Length = length;
    Text = text;
  }

  protected TextSearchMatch(TextSearchMatch other)
    : this(other.Criteria, other.Range, other.Index, other.Length, other.Text) { }

  /// <summary>The criteria the match was found with.</summary>
  public ITextSearchCriteria Criteria { get; }
  public TextRange Range { get; }
  public int Index { get; }
  public int Length { get; }
  public string Text { get; }

  public override string ToString() => $"{Range} {Text}";
}
