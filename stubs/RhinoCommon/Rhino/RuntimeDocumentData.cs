// Stand-in for the host SDK: Rhino.RuntimeDocumentData, values plug-ins keep with an open document under
// keys of their own; held in memory and dropped with the document.
using System.Collections.Generic;

namespace Rhino
{
  public class RuntimeDocumentData
  {
    readonly Dictionary<object, object> m_values = new Dictionary<object, object>();

    public void Add(object key, object value) => m_values.Add(key, value);

    public T TryGetValue<T>(object key) where T : class => m_values.TryGetValue(key, out var value) ? value as T : null;
  }
}
