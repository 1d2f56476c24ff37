// Stand-in for the host scripting core (Rhino.Runtime.Code): runs an action under a per-id lock, held across processes
// (a lock file in the core's data folder), telling whether it is this process's first run for that id.

namespace Rhino.Runtime.Code;

public static class Access
{
  static readonly Dictionary<string, object> s_locks = new Dictionary<string, object>();
  static readonly Dictionary<string, int> s_depths = new Dictionary<string, int>();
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
      // The file is locked by the outermost run of this process only (a run inside a run holds it already).
      s_depths.TryGetValue(id, out var depth);
      using var file = depth == 0 ? LockFile(id) : null;
      s_depths[id] = depth + 1;
      try
      {
        bool isFirst;
        lock (s_locks) isFirst = s_ran.Add(id);
        return action(isFirst, false);
      }
      finally { s_depths[id] = depth; }
    }
  }

  public static void Run(string id, Action<bool, bool> action)
    => Run<bool>(id, (isFirst, wasAbandoned) => { action(isFirst, wasAbandoned); return true; });

  /// <summary>Opens <c>&lt;id&gt;.lock</c> in the data folder for this process alone, waiting while another holds it.</summary>
  static FileStream LockFile(string id)
  {
    var path = System.IO.Path.Combine(RhinoCode.Directory, id + ".lock");
    while (true)
    {
      try { return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
      catch (IOException) { Thread.Sleep(50); }
    }
  }
}
