// Stand-in for the host scripting core (Rhino.Runtime.Code): the kinds of package environments registered with the core (hosts register them).
using Rhino.Runtime.Code.Environments;

namespace Rhino.Runtime.Code.Registry;

public sealed class EnvironsRegistry : IEnumerable<IEnvirons>
{
  readonly List<IEnvirons> m_environs = new List<IEnvirons>();

  /// <summary>Registers <paramref name="environs"/>; false when one of the same id is registered.</summary>
  public bool TryRegister(IEnvirons environs)
  {
    lock (m_environs)
    {
      if (environs is null || m_environs.Any(e => e.Id.Id == environs.Id.Id))
        return false;
      m_environs.Add(environs);
      return true;
    }
  }

  public IEnumerator<IEnvirons> GetEnumerator()
  {
    IEnvirons[] environs;
    lock (m_environs)
      environs = m_environs.ToArray();
    return ((IEnumerable<IEnvirons>)environs).GetEnumerator();
  }

  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
