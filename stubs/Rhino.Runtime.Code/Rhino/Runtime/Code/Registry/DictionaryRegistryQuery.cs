// Stand-in for the host scripting core (Rhino.Runtime.Code): the entries of a registry a query found.

namespace Rhino.Runtime.Code.Registry;

public class DictionaryRegistryQuery<TEntry, TIdentity, TSpec, TRegistry> : IEnumerable<TEntry>
{
  readonly TEntry[] m_entries;
  public DictionaryRegistryQuery(IEnumerable<TEntry> entries) { m_entries = entries.ToArray(); }
  public int Count => m_entries.Length;
  public IEnumerator<TEntry> GetEnumerator() => ((IEnumerable<TEntry>)m_entries).GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
