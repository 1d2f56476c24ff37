// Stand-in for the host scripting core (Rhino.Runtime.Code): base of the text transformers.

namespace Rhino.Runtime.Code.Text;

public abstract class TextTransformer : ITextTransformer
{
  public TextPositionConverter PositionConverter { get; protected set; }

  public abstract bool Transform(BuildContext context, ICode code, string text, out string transformedText);
}
