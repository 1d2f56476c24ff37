// Stand-in for the older node editor's SDK: a component that can solve its steps on worker tasks.
// A solution goes through the steps twice: first with InPreSolve set, when each step may start a task
// and add it to TaskList; then again, when each step collects its task's result with
// GetSolveResults (false when that step started no task) and writes its outputs.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper.Kernel
{
  public abstract class GH_TaskCapableComponent<T> : GH_Component
  {
    private CancellationTokenSource m_cancel = new CancellationTokenSource();

    protected GH_TaskCapableComponent(string name, string nickname, string description, string category, string subCategory)
      : base(name, nickname, description, category, subCategory) { }

    public bool InPreSolve { get; private set; }
    public List<Task<T>> TaskList { get; } = new List<Task<T>>();
    public CancellationToken CancelToken => m_cancel.Token;

    public bool GetSolveResults(IGH_DataAccess data, out T result)
    {
      result = default;
      if (data.Iteration >= TaskList.Count || TaskList[data.Iteration] is null)
        return false;
      var task = TaskList[data.Iteration];
      try
      {
        task.Wait(CancelToken);
      }
      catch (System.Exception)
      {
        return false;
      }
      if (task.Status != TaskStatus.RanToCompletion)
        return false;
      result = task.Result;
      return true;
    }

    internal override void SolveAllIterations()
    {
      m_cancel = new CancellationTokenSource();
      TaskList.Clear();
      InPreSolve = true;
      try
      {
        RunIterations();
      }
      finally
      {
        InPreSolve = false;
      }
      foreach (var param in Params.Output)
        param.ClearData();
      RunIterations();
      TaskList.Clear();
    }
  }
}
