// Stand-in for the host scripting core (Rhino.Runtime.Code): transforms a code's text (and a caret position) for editor support.

namespace Rhino.Runtime.Code.Text;

public interface ISupportTextTransformer
{
  bool Transform(ICode code, string text, int position, out string transformedText, out int transformedPosition);
}
