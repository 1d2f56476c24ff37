// Stand-in for the host scripting core (Rhino.Runtime.Code): the frames a debugged run reached, by context and thread.

namespace Rhino.Runtime.Code.Execution.Debugging;

public sealed class DebugResults : IDebugData
{
  readonly object m_lock = new object();
  readonly Dictionary<ContextIdentity, List<ExecThread>> m_threads = new Dictionary<ContextIdentity, List<ExecThread>>();
  readonly HashSet<ContextIdentity> m_running = new HashSet<ContextIdentity>();

  public ContextIdentity CurrentContext { get; private set; } = ContextIdentity.Empty;
  public ExecThread CurrentThread { get; private set; } = ExecThread.Empty;

  /// <summary>Records where a thread of <paramref name="context"/> is; it becomes the current one.</summary>
  public void Report(ContextIdentity context, ExecThread thread, bool running)
  {
    lock (m_lock)
    {
      if (!m_threads.TryGetValue(context, out var threads))
        m_threads[context] = threads = new List<ExecThread>();
      threads.RemoveAll(t => t.Id == thread.Id);
      threads.Add(thread);
      if (running) m_running.Add(context); else m_running.Remove(context);
      CurrentContext = context;
      CurrentThread = thread;
    }
  }

  /// <summary>The threads of <paramref name="context"/>, at most <paramref name="runs"/> of them (all when not positive).</summary>
  public IEnumerable<ExecThread> GetThreads(int runs, ContextIdentity context)
  {
    lock (m_lock)
    {
      if (!m_threads.TryGetValue(context, out var threads)) return Array.Empty<ExecThread>();
      return (runs > 0 ? threads.Skip(Math.Max(0, threads.Count - runs)) : threads).ToArray();
    }
  }

  public int GetRunCount() { lock (m_lock) return m_threads.Count; }

  public IEnumerable<ContextIdentity> GetContexts(int runs) { lock (m_lock) return m_threads.Keys.Take(Math.Max(0, runs)).ToArray(); }

  public bool IsRunning(ContextIdentity context) { lock (m_lock) return m_running.Contains(context); }

  public void Clear()
  {
    lock (m_lock)
    {
      m_threads.Clear();
      m_running.Clear();
      CurrentContext = ContextIdentity.Empty;
      CurrentThread = ExecThread.Empty;
    }
  }
}
