// Stand-in for the host scripting core (Rhino.Runtime.Code): receives progress reports; by default writes their messages to the console.

namespace Rhino.Runtime.Code;

public class ProgressReporter : IProgress<ProgressReport>
{
  public ProgressReporter(bool cancellable) { Cancellable = cancellable; }

  public bool Cancellable { get; }

  public virtual void Report(ProgressReport report)
  {
    if (IsSuppressed(report)) return;
    Console.WriteLine(report.Message);
  }

  /// <summary>A report that carries nothing to show (none, or no message before completion).</summary>
  protected bool IsSuppressed(ProgressReport report)
    => report is null || (!report.IsComplete && string.IsNullOrWhiteSpace(report.Message));
}
