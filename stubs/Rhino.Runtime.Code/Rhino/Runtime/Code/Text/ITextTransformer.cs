// Stand-in for the host scripting core (Rhino.Runtime.Code): transforms a code's text before it is built.
using Rhino.Runtime.Code.Diagnostics;

namespace Rhino.Runtime.Code.Text;

public interface ITextTransformer
{
  TextPositionConverter PositionConverter { get; }

  bool Transform(BuildContext context, ICode code, string text, out string transformedText);
}
