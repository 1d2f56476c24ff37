// Stand-in for the host scripting core (Rhino.Runtime.Code): maps positions of a text that gained or lost lines at its start.

namespace Rhino.Runtime.Code.Text;

public sealed class TextLineShiftConverter : TextPositionConverter
{
  readonly int m_shift;

  public TextLineShiftConverter(int shift) { m_shift = shift; }

  public override TextPosition Convert(TextPosition position)
    => position.LineNumber <= 0 ? position : new TextPosition(Math.Max(0, position.LineNumber + m_shift), position.ColumnNumber);
}
