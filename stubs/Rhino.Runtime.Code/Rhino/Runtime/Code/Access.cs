// Stand-in for the host scripting core (Rhino.Runtime.Code): runs an action under a per-id lock, telling whether it is the first run for that id.

namespace Rhino.Runtime.Code;

public static class Access
{
  static readonly Dictionary<string, object> s_locks = new Dictionary<string, object>();
  static readonly HashSet<string> s_ran = new HashSet<string>();

  /// <summary>Runs <paramref name="action"/>(isFirst, wasAbandoned) under the lock of <paramref name="id"/>.</summary>
  public static T Run<T>(string id, Func<bool, bool, T> action)
  {
    object gate;
    lock (s_locks)
    {
      if (!s_locks.TryGetValue(id, out gate)) s_locks[id] = gate = new object();
    }
    lock (gate)
    {
      bool isFirst;
      lock (s_locks) isFirst = s_ran.Add(id);
      return action(isFirst, false);
    }
  }

  public static void Run(string id, Action<bool, bool> action)
    => Run<bool>(id, (isFirst, wasAbandoned) => { action(isFirst, wasAbandoned); return true; });
}
