// Stand-in for the host SDK: Rhino.DocObjects.Tables.NamedViewTable, the named views of a document,
// kept in memory; a new document has none.
using System.Collections;
using System.Collections.Generic;

namespace Rhino.DocObjects.Tables
{
  public sealed class NamedViewTable : IEnumerable<ViewInfo>
  {
    readonly List<ViewInfo> m_views = new List<ViewInfo>();

    internal NamedViewTable() { }

    public IEnumerator<ViewInfo> GetEnumerator() => m_views.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
