// Stand-in for the host scripting core (Rhino.Runtime.Code): a line and column in a text (1-based; 0 for none).

namespace Rhino.Runtime.Code.Text;

public sealed class TextPosition : IEquatable<TextPosition>, IComparable<TextPosition>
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

  public bool Equals(TextPosition other) => other is not null && LineNumber == other.LineNumber && ColumnNumber == other.ColumnNumber;
  public override bool Equals(object obj) => obj is TextPosition p && Equals(p);
  public override int GetHashCode() => LineNumber * 397 ^ ColumnNumber;
  public static bool operator ==(TextPosition a, TextPosition b) => a is null ? b is null : a.Equals(b);
  public static bool operator !=(TextPosition a, TextPosition b) => !(a == b);

  /// <summary>Orders by line, then by column.</summary>
  public int CompareTo(TextPosition other)
  {
    if (other is null) return 1;
    var c = LineNumber.CompareTo(other.LineNumber);
    return c != 0 ? c : ColumnNumber.CompareTo(other.ColumnNumber);
  }

  public static bool operator <(TextPosition a, TextPosition b) => a.CompareTo(b) < 0;
  public static bool operator >(TextPosition a, TextPosition b) => a.CompareTo(b) > 0;
  public static bool operator <=(TextPosition a, TextPosition b) => a.CompareTo(b) <= 0;
  public static bool operator >=(TextPosition a, TextPosition b) => a.CompareTo(b) >= 0;

  /// <summary>Reads "line" or "line:column" (also "line,column").</summary>
  public static bool TryParse(string text, out TextPosition position)
  {
    position = None;
    if (string.IsNullOrWhiteSpace(text)) return false;
    var parts = text.Split(new[] { ':', ',' }, StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length < 1 || parts.Length > 2) return false;
    if (!int.TryParse(parts[0].Trim(), out var line) || line < 1) return false;
    int column = 1;
    if (parts.Length == 2 && (!int.TryParse(parts[1].Trim(), out column) || column < 1)) return false;
    position = new TextPosition(line, column);
    return true;
  }
  public override string ToString() => $"{LineNumber}:{ColumnNumber}";
}
