// Stand-in for the host scripting core (Rhino.Runtime.Code): the project servers registered with the core.
using Rhino.Runtime.Code.Registry;

namespace Rhino.Runtime.Code.Projects;

public sealed class ProjectServerRegistry : IEnumerable<IProjectServer>
{
  readonly object m_lock = new object();
  readonly List<IProjectServer> m_servers = new List<IProjectServer>();
  public void Register(IProjectServer server) { lock (m_lock) if (!m_servers.Contains(server)) m_servers.Add(server); }
  IProjectServer[] Registered() { lock (m_lock) return m_servers.ToArray(); }
  public IEnumerable<IProjectServer> Query() => Registered();
  public IEnumerator<IProjectServer> GetEnumerator() => ((IEnumerable<IProjectServer>)Registered()).GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
