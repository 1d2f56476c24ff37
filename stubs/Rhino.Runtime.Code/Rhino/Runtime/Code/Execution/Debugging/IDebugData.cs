// Stand-in for the host scripting core (Rhino.Runtime.Code): what a debugger reports: the contexts that ran, their threads and frames.

namespace Rhino.Runtime.Code.Execution.Debugging;

public interface IDebugData
{
  ContextIdentity CurrentContext { get; }
  ExecThread CurrentThread { get; }

  /// <summary>How many runs were reported.</summary>
  int GetRunCount();
  /// <summary>The contexts of the last <paramref name="runs"/> runs.</summary>
  IEnumerable<ContextIdentity> GetContexts(int runs);
  IEnumerable<ExecThread> GetThreads(int runs, ContextIdentity context);
  bool IsRunning(ContextIdentity context);
}
