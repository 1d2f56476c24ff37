// Stand-in for the host scripting core (Rhino.Runtime.Code): Library<T>, a library that keeps its codes in memory.

namespace Rhino.Runtime.Code;

public abstract class Library<T> : ILibrary, IEnumerable<T> where T : ICode
{
  readonly object m_lock = new object();
  readonly List<T> m_codes = new List<T>();

  protected Library(Uri @base) { Base = @base; }

  public Uri Base { get; }

  public IEnumerable<T> GetCodes() { lock (m_lock) return m_codes.ToArray(); }

  IEnumerable<ICode> ILibrary.GetCodes() => GetCodes().Cast<ICode>();

  protected void LockAndAdd(T code) { lock (m_lock) m_codes.Add(code); }

  public IEnumerator<T> GetEnumerator() => GetCodes().GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
