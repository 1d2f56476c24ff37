// Stand-in for the host scripting core (Rhino.Runtime.Code): a library filter that keeps the codes whose title or file name matches a text search.
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code;

public class SearchCriteriaLibraryFilter : ILibraryFilter
{
  protected readonly TextSearchCriteria m_criteria;

  public SearchCriteriaLibraryFilter(TextSearchCriteria criteria) { m_criteria = criteria; }

  /// <summary>True when there is no search term, or the code's title or file name matches it.</summary>
  public virtual bool Matches(ICode code)
  {
    if (!m_criteria.HasSearchTerm)
      return true;
    return m_criteria.Matches(code.Title ?? string.Empty)
        || (code.Uri is not null && m_criteria.Matches(code.Uri.GetName()));
  }
}
