// Stand-in for the host scripting core (Rhino.Runtime.Code): a text search and its replacement.

namespace Rhino.Runtime.Code.Text;

public class TextSearchReplaceCriteria : TextSearchCriteria
{
}
