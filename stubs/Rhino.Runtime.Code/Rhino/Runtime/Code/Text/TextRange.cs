// Stand-in for the host scripting core (Rhino.Runtime.Code): a range of a text between two positions.

namespace Rhino.Runtime.Code.Text;

public readonly struct TextRange
{
  public TextRange(int startLine, int startColumn, int endLine, int endColumn)
  {
    Start = new TextPosition(startLine, startColumn);
    End = new TextPosition(endLine, endColumn);
  }

  public TextPosition Start { get; }
  public TextPosition End { get; }

  public override string ToString() => $"{Start}-{End}";
}
