// Stand-in for the host scripting core (Rhino.Runtime.Code): a completion item offered by a language's editor support.

namespace Rhino.Runtime.Code.Languages;

public sealed class CompletionInfo
{
  public CompletionInfo(string text, CompletionKind kind)
    : this(text, string.Empty, string.Empty, text, text, kind) { }

  public CompletionInfo(string text, string detail, string documentation, string sortText, string commitText, CompletionKind kind)
    : this(text, detail, documentation, sortText, text, commitText, kind, null) { }

  public CompletionInfo(string text, string detail, string documentation, string sortText, string filterText, string commitText, CompletionKind kind, TextRange range = null)
  {
    Text = text;
    Detail = detail;
    Description = documentation;
    SortText = sortText;
    FilterText = filterText;
    CommitText = commitText;
    Kind = kind;
    Range = range ?? TextRange.Empty;
  }

  public string Text { get; }
  public string Detail { get; }
  public string Description { get; }
  public string SortText { get; }
  public string FilterText { get; }
  public string CommitText { get; }
  public CompletionKind Kind { get; }
  public TextRange Range { get; }

  public override string ToString() => Text;
}
