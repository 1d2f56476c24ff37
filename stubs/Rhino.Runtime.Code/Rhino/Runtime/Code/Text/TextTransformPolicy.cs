// Stand-in for the host scripting core (Rhino.Runtime.Code): whether the core transforms a code's text on its own (Default)
// or leaves it to the transformers a host pushes (None).

namespace Rhino.Runtime.Code.Text;

public enum TextTransformPolicy
{
  Default,
  None,
}
