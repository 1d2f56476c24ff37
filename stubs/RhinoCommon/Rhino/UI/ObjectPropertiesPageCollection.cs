// Stand-in for the host SDK: Rhino.UI.ObjectPropertiesPageCollection, the pages plug-ins add to the object properties panel.
using System.Collections.Generic;

namespace Rhino.UI
{
  public class ObjectPropertiesPageCollection
  {
    internal readonly List<ObjectPropertiesPage> m_pages = new List<ObjectPropertiesPage>();

    internal ObjectPropertiesPageCollection() { }

    public void Add(ObjectPropertiesPage page) => m_pages.Add(page);
  }
}
