// Stand-in for the host scripting core (Rhino.Runtime.Code): kinds of editors a language offers.

namespace Rhino.Runtime.Code.Languages;

public enum EditorKind
{
  None,
  Code,
  Custom,
}
