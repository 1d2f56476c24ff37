// Stand-in for the host scripting core (Rhino.Runtime.Code): maps positions in a transformed text back to the original text.

namespace Rhino.Runtime.Code.Text;

public abstract class TextPositionConverter
{
  public abstract TextPosition Convert(TextPosition position);

  public virtual IDictionary<TextPosition, TextPosition> Convert(IEnumerable<TextPosition> positions)
  {
    var results = new Dictionary<TextPosition, TextPosition>();
    foreach (var position in positions)
      results[position] = Convert(position);
    return results;
  }
}
