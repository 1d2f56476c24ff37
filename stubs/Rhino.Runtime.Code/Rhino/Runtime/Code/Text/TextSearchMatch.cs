// Stand-in for the host scripting core (Rhino.Runtime.Code): a match of a text search.

namespace Rhino.Runtime.Code.Text;

public class TextSearchMatch
{
}
