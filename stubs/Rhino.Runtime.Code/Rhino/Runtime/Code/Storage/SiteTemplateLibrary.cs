// Stand-in for the host scripting core (Rhino.Runtime.Code): SiteTemplateLibrary<T>, a storage site library of the
// templates (codes) it is given, kept in memory under its base; none is hidden.

namespace Rhino.Runtime.Code.Storage;

public class SiteTemplateLibrary<T> : SiteLibrary<T>, IEnumerable<T> where T : ICode
{
  public SiteTemplateLibrary(Uri baseUri, params T[] templates) : base(baseUri)
  {
    foreach (var template in templates)
      Add(template);
  }

  public void Add(T template) => m_codes.Add(template);

  public override bool IsHidden(ILibraryPath path) => false;
  public override bool IsHidden(T code) => false;

  public IEnumerator<T> GetEnumerator() => m_codes.GetEnumerator();
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
