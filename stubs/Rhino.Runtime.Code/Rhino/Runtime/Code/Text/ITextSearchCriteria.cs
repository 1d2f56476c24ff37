// Stand-in for the host scripting core (Rhino.Runtime.Code): what a text search looks for.

namespace Rhino.Runtime.Code.Text;

public interface ITextSearchCriteria
{
  string SearchTerm { get; }
  bool IsRegex { get; }
  bool IsCaseSensitive { get; }
}
