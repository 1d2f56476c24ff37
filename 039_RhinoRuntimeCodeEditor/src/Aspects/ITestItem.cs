/*
 * Declares a test tree entry, flagged as group or not, read out as a test group or a test through
 * the matching TryGet overload. It runs with a progress reporter, optionally cancellable, and
 * keeps its last timed result and a failed count.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using INotify = System.ComponentModel.INotifyPropertyChanged;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Testing;
using Rhino.Runtime.Code.Execution;
using System.Threading;
using System.Threading.Tasks;

public interface ITestItem : ISiteItem
{
  bool IsGroup { get; }

  bool CanRun { get; }

  bool TryGet(out StoredTestGroup path);

  bool TryGet(out StoredTest code);

  TimedRunResult? LastResult { get; }

  int GetFailedCount();

  Task Run(ProgressReporter reporter);

  Task Run(ProgressReporter reporter, CancellationToken token);

  Task Cancel();

  Task Clear();
}
