// Stand-in for the host scripting core (Rhino.Runtime.Code): a range of a text between two positions.

namespace Rhino.Runtime.Code.Text;

public sealed class TextRange : IEquatable<TextRange>
{
  /// <summary>No range (all positions 0).</summary>
  public static TextRange Empty { get; } = new TextRange(0, 0, 0, 0);

  public TextRange(int startLine, int startColumn, int endLine, int endColumn)
  {
    Start = new TextPosition(startLine, startColumn);
    End = new TextPosition(endLine, endColumn);
  }

  public TextPosition Start { get; }
  public TextPosition End { get; }

  /// <summary>True when <paramref name="position"/> is within the range (ends included).</summary>
  public bool Contains(TextPosition position) => position is not null && Start <= position && position <= End;

  public bool Equals(TextRange other) => other is not null && Start.Equals(other.Start) && End.Equals(other.End);
  public override bool Equals(object obj) => Equals(obj as TextRange);
  public override int GetHashCode() => Start.GetHashCode() * 397 ^ End.GetHashCode();

  public override string ToString() => $"{Start}-{End}";
}
