// Stand-in for the host scripting core (Rhino.Runtime.Code): the sources a code's text can refer to (e.g. the other codes of its library).

namespace Rhino.Runtime.Code.Text;

public sealed class TextReferences : IEnumerable<SourceCode>
{
  readonly List<SourceCode> m_sources = new List<SourceCode>();

  /// <summary>Replaces the sources.</summary>
  public void Set(IEnumerable<SourceCode> sources)
  {
    var list = sources.ToArray();
    lock (m_sources)
    {
      m_sources.Clear();
      m_sources.AddRange(list);
    }
  }

  public void Clear()
  {
    lock (m_sources)
      m_sources.Clear();
  }

  public IEnumerator<SourceCode> GetEnumerator()
  {
    SourceCode[] sources;
    lock (m_sources)
      sources = m_sources.ToArray();
    return ((IEnumerable<SourceCode>)sources).GetEnumerator();
  }

  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
