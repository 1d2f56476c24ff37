// Stand-in for the host scripting core (Rhino.Runtime.Code): a line and column in a text (1-based; 0 for none).

namespace Rhino.Runtime.Code.Text;

public readonly struct TextPosition : IEquatable<TextPosition>
{
  public static TextPosition None { get; } = new TextPosition(0, 0);
  public static TextPosition Start { get; } = new TextPosition(1, 1);

  public TextPosition(int lineNumber, int columnNumber = 1)
  {
    LineNumber = lineNumber;
    ColumnNumber = columnNumber;
  }

  public TextPosition(TextPosition other) : this(other.LineNumber, other.ColumnNumber) { }

  public int LineNumber { get; }
  public int ColumnNumber { get; }

  public bool Equals(TextPosition other) => LineNumber == other.LineNumber && ColumnNumber == other.ColumnNumber;
  public override bool Equals(object obj) => obj is TextPosition p && Equals(p);
  public override int GetHashCode() => LineNumber * 397 ^ ColumnNumber;
  public static bool operator ==(TextPosition a, TextPosition b) => a.Equals(b);
  public static bool operator !=(TextPosition a, TextPosition b) => !a.Equals(b);
  public override string ToString() => $"{LineNumber}:{ColumnNumber}";
}
