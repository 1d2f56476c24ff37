// Stand-in for the host scripting core (Rhino.Runtime.Code): what a text search looks for (a pattern and whether case matters).

namespace Rhino.Runtime.Code.Text;

public class TextSearchCriteria : ITextSearchCriteria
{
}
