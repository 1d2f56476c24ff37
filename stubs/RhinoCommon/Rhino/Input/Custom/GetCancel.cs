// Stand-in for the host SDK: Rhino.Input.Custom.GetCancel, waits for background work while the user
// may press Escape. The host example has no Escape key: the wait ends when the work ends.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Commands;

namespace Rhino.Input.Custom
{
  public class GetCancel : GetBaseClass
  {
    readonly CancellationTokenSource m_cancel = new CancellationTokenSource();

    public GetCancel() { }

    public CancellationToken Token => m_cancel.Token;
    public bool ProgressReporting { get; set; } = true;

    public Commands.Result Wait(Task task, RhinoDoc doc) => WaitAll(new[] { task }, doc);

    public Commands.Result WaitAll(IEnumerable<Task> tasks, RhinoDoc doc)
    {
      var all = tasks.ToArray();
      try
      {
        Task.WaitAll(all);
      }
      catch (System.AggregateException)
      {
      }
      if (all.Any(t => t.IsCanceled))
        return Commands.Result.Cancel;
      return all.Any(t => t.IsFaulted) ? Commands.Result.Failure : Commands.Result.Success;
    }
  }
}
