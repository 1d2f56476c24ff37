// Stand-in for the host scripting core (Rhino.Runtime.Code): a hover help item.

namespace Rhino.Runtime.Code.Languages;

public sealed class HoverInfo
{
  public HoverInfo(string text) { Text = text; }

  public string Text { get; }

  public override string ToString() => Text;
}
