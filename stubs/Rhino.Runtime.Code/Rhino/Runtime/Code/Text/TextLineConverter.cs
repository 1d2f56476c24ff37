// Stand-in for the host scripting core (Rhino.Runtime.Code): maps line positions of a transformed text back to the text
// it came from, where a transformer made some lines into several (Move) up to the text's last line (End).

namespace Rhino.Runtime.Code.Text;

public sealed class TextLineConverter : TextPositionConverter
{
  readonly SortedDictionary<int, int> m_moves = new SortedDictionary<int, int>();
  int m_lastLine = int.MaxValue;

  /// <summary>The lines after <paramref name="line"/> of the original text moved down by <paramref name="count"/> lines.</summary>
  public void Move(int line, int count)
  {
    m_moves.TryGetValue(line, out var moved);
    m_moves[line] = moved + count;
  }

  /// <summary>The original text ends at <paramref name="line"/>.</summary>
  public void End(int line) => m_lastLine = line;

  public override TextPosition Convert(TextPosition position)
  {
    if (position.LineNumber <= 0) return position;
    var offset = 0;
    foreach (var move in m_moves)
    {
      var start = move.Key + offset;
      if (position.LineNumber <= start)
        break;
      // a line inside the lines a transformer added maps to the line they came from
      if (position.LineNumber <= start + move.Value)
        return new TextPosition(Math.Min(move.Key, m_lastLine), position.ColumnNumber);
      offset += move.Value;
    }
    return new TextPosition(Math.Min(position.LineNumber - offset, m_lastLine), position.ColumnNumber);
  }
}
