using Grasshopper2.Collections;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper2.Doc
{
  public class SolutionServer
  {
    /// <summary>
    /// This is the capacity of the circular history buffer; it holds the most recent 8192 finished
    /// runs.
    /// </summary>
    public const int MaximumHistoryCount = 8192;
    #region Members
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool _triggerViewportUpdatesOnCompletedSolution = false;

    private ServerState _state;
    private readonly CircularArray<SolutionRecord> _history = new CircularArray<SolutionRecord>(MaximumHistoryCount);
    #endregion

    #region Event delegates

    /// <summary>
    /// Called when a new solution id has been assigned, before delayed, cancelled and faulted objects are expired
    /// and before the solution is created. Not called when solutions are disabled.
    /// </summary>
    public event EventHandler<SolutionIdEventArgs>? SolutionAboutToStart;

    /// <summary>
    /// Called just before solution computation is about to start.
    /// This event is called on whatever thread starts solution computation.
    /// </summary>
    public event EventHandler<SolutionEventArgs>? SolutionStarted;
    /// <summary>
    /// Called after a started solution computation has stopped.
    /// </summary>
    public event EventHandler<SolutionEventArgs>? SolutionStopped;
    /// <summary>
    /// Called whenever a started solution was cancelled. This event and <see cref="SolutionCompleted"/> are mutually exclusive,
    /// and it is raised before <see cref="SolutionStopped"/>.
    /// </summary>
    public event EventHandler<SolutionEventArgs>? SolutionCancelled;
    /// <summary>
    /// Called whenever a started solution has run without being cancelled. This event does not indicate whether errors were emitted during computation. 
    /// This event is raised before <see cref="SolutionStopped"/>.
    /// </summary>
    public event EventHandler<SolutionEventArgs>? SolutionCompleted;
    /// <summary>
    /// Called when an exception occurred while starting or running a solution.
    /// </summary>
    public event EventHandler<SolutionExceptionEventArgs>? SolutionFaulted;

    private void OnSolutionAboutToStart(SolutionId solutionId) => SolutionAboutToStart?.Invoke(this, new SolutionIdEventArgs(Document, solutionId));
    private void OnSolutionStarted(Solution solution) => SolutionStarted?.Invoke(this, new SolutionEventArgs(solution));
    private void OnSolutionStopped(Solution solution) => SolutionStopped?.Invoke(this, new SolutionEventArgs(solution));
    private void OnSolutionCancelled(Solution solution) => SolutionCancelled?.Invoke(this, new SolutionEventArgs(solution));
    private void OnSolutionCompleted(Solution solution)
    {
      SolutionCompleted?.Invoke(this, new SolutionEventArgs(solution));
      if (_triggerViewportUpdatesOnCompletedSolution)
        Document.Display.UpdateDisplay();
    }
    private void OnSolutionException(Solution solution, Exception exception) => SolutionFaulted?.Invoke(this, new SolutionExceptionEventArgs(solution, exception));
    #endregion

    public SolutionServer(Document document)
    {
      Document = document ?? throw new ArgumentNullException(nameof(document));
      // The server starts with no running or completed solution, in the Required phase.
      _state = new ServerState(null, null, SolutionPhase.Required);
    }
    /// <summary>
    /// This document.
    /// </summary>
    internal Document Document { get; }

    public ServerState State
    {
      get => _state;
      private set
      {
        // A state is accepted only if its RelevantId is not older than the current one. This keeps
        // a stale thread from overwriting the state written by a newer solution.
        if (value.RelevantId >= _state.RelevantId)
          _state = value;
      }
    }

    /// <summary>
    /// Called when the EnableSolutions flag changes.
    /// </summary>
    public static event EventHandler? EnabledChanged;
    public static bool EnableSolutions
    {
      get => _enable;
      set
      {
        if (_enable == value) return;
        _enable = value;
        EnabledChanged?.Invoke(null, EventArgs.Empty);
      }
    }

    readonly ConcurrentBag<IDocumentObject> _delayList = new ConcurrentBag<IDocumentObject>();
    private static bool _enable = true;
    private Timer? _delayTimer;
    private int _startGate;
    private bool _startRequested;
    private SolutionMode _startRequestMode;
    private System.Threading.CancellationTokenSource? _startRequestSource;
    private TaskCompletionSource<Solution>? _startRequestCompletion;
    private readonly object _startRequestLock = new object();

    /// <summary>
    /// Queues an object to be expired before the next solution. If no solution is running, a new solution is started
    /// right away, otherwise a new solution is started once the running one is older than the delay period.
    /// </summary>
    public void DelayedExpire(IDocumentObject obj)
    {
      _delayList.Add(obj);
      var running = State.CurrentlyRunning;
      if (running is null)
        Start();
      else
        ArmDelayTimer(running);
    }

    private void ArmDelayTimer(Solution running)
    {
      // Only one delay timer is armed at a time. Later delayed expirations reuse the pending one.
      if (Volatile.Read(ref _delayTimer) is not null)
        return;
      // The timer fires when the running solution reaches the delay period. Example: a 500 ms
      // period with a solution 200 ms old gives a 300 ms wait.
      var remaining = TimeSpan.FromMilliseconds((int)Settings.DelayPeriod) - running.Age;
      if (remaining < TimeSpan.Zero)
        remaining = TimeSpan.Zero;
      var timer = new Timer(_ => DelayTimerElapsed(), null, Timeout.Infinite, Timeout.Infinite);
      // Two threads may race to arm the timer. The loser disposes of its unstarted timer.
      if (Interlocked.CompareExchange(ref _delayTimer, timer, null) is not null)
        timer.Dispose();
      else
        timer.Change(remaining, Timeout.InfiniteTimeSpan);
    }

    private void DelayTimerElapsed()
    {
      // The timer is cleared before the checks below so that ArmDelayTimer can arm a new one.
      Interlocked.Exchange(ref _delayTimer, null)?.Dispose();
      if (_delayList.IsEmpty)
        return;
      var running = State.CurrentlyRunning;
      // If the running solution is still younger than the delay period, the timer is re-armed
      // instead of starting a new solution.
      if (running is null || running.Age >= TimeSpan.FromMilliseconds((int)Settings.DelayPeriod))
        Start();
      else
        ArmDelayTimer(running);
    }

    /// <summary>
    /// Expires each queued delayed object once, unless it is already expired.
    /// </summary>
    /// <returns>The number of objects that were expired.</returns>
    private int ExpireDelayedObjects()
    {
      var ct = 0;

      var tempList = new List<IDocumentObject>();
      while (!_delayList.IsEmpty)
      {
        if (!_delayList.TryTake(out var obj))
          break;
        // The same object can be queued several times. A reference check against the objects
        // already taken keeps each expire to once per drain.
        var dublicate = false;
        for (int i = 0; i < tempList.Count; i++)
          if (tempList[i] == obj)
          {
            dublicate = true;
            break;
          }
        if (!dublicate)
        {
          tempList.Add(obj);
          // Objects that are already expired are skipped and not counted.
          if (obj.State.Phase != Phase.Expired)
          {
            obj.Expire();
            ct++;
          }
        }
      }
      return ct;
    }

    private int ExpireCancelledAndFaultedObjects() => ExpireCancelledAndFaultedObjects(Document.Objects.ActiveObjects);
    /// <summary>
    /// Expires all cancelled and faulted objects among the given objects and their families.
    /// </summary>
    /// <returns>The number of objects that were expired.</returns>
    private int ExpireCancelledAndFaultedObjects(IEnumerable<IDocumentObject> objects)
    {
      var ct = 0;
      foreach (var obj in objects)
        foreach (var o in obj.EntireFamily)
        {
          var phase = o.State.Phase;
          switch (phase)
          {
            case Phase.Cancelled:
            case Phase.Faulted:
              o.Expire();
              ct++;
              break;
          }
        }
      return ct;
    }

    public void Stop()
    {
      var state = State;
      if (state.CurrentlyRunning is null)
        return;
      // A solution that has already finished is left alone, so the state is not rolled back to
      // Cancelled.
      switch (state.CurrentlyRunning.Phase)
      {
        case SolutionPhase.Completed:
        case SolutionPhase.Cancelled:
        case SolutionPhase.Faulted:
          return;

        default:
          break;
      }
      state.CurrentlyRunning.Cancel();
      Logger.Add(Level.Info, $"In progress solution '{state.CurrentlyRunning.Id}' cancelled.");
      State = new ServerState(state.CurrentlyRunning, null, SolutionPhase.Cancelled);
    }

    public Solution StartWait()
    {
      return StartWait(null, SolutionMode.Regular);
    }

    public Solution StartWait(System.Threading.CancellationTokenSource? source, SolutionMode mode = SolutionMode.Regular)
    {
      var task = CreateSolution(source, mode);
      // With solutions disabled the solution comes back already cancelled, and it is returned
      // without being run.
      if (task.Token.IsCancellationRequested)
        return task;
      StartSolution(task);
      return task;
    }

    /// <summary>
    /// Requests a new solution. If another thread is already creating a solution, the request is picked up by that thread
    /// once it is done; requests made in the meantime are merged and the most recent source and mode are used.
    /// </summary>
    /// <returns>A task that completes with the solution that served the request.</returns>
    public Task<Solution> Start(SolutionMode mode = SolutionMode.Regular) => Start(null, mode);
    public Task<Solution> Start(System.Threading.CancellationTokenSource? source, SolutionMode mode = SolutionMode.Regular)
    {
      Task<Solution> result;
      lock (_startRequestLock)
      {
        // Requests made while another thread holds the gate only overwrite source and mode. All of
        // them share one completion, so every caller waits on the same solution.
        _startRequested = true;
        _startRequestSource = source;
        _startRequestMode = mode;
        if (_startRequestCompletion is null)
          _startRequestCompletion = new TaskCompletionSource<Solution>();
        result = _startRequestCompletion.Task;
      }
      PumpStartRequests();
      return result;
    }

    private void PumpStartRequests()
    {
      for (;;)
      {
        // The gate lets one thread at a time create solutions. Other threads return at once and
        // leave their request to the gate holder.
        if (Interlocked.CompareExchange(ref _startGate, 1, 0) != 0)
        {
          Logger.Add(Level.Info, "Solution start deferred, another thread is already creating a solution.");
          return;
        }
        try
        {
          for (;;)
          {
            CancellationTokenSource? source;
            SolutionMode mode;
            TaskCompletionSource<Solution>? completion;
            lock (_startRequestLock)
            {
              if (!_startRequested)
                break;
              _startRequested = false;
              source = _startRequestSource;
              mode = _startRequestMode;
              completion = _startRequestCompletion;
              _startRequestSource = null;
              _startRequestCompletion = null;
            }
            try
            {
              // The continuation runs synchronously, so each waiting caller's task completes with
              // the outcome of the solution that served the request.
              StartInternal(source, mode).ContinueWith(t =>
              {
                if (t.IsCanceled)
                  completion!.TrySetCanceled();
                else if (t.IsFaulted)
                  completion!.TrySetException(t.Exception!.InnerExceptions);
                else
                  completion!.TrySetResult(t.Result);
              }, TaskContinuationOptions.ExecuteSynchronously);
            }
            catch (Exception ex)
            {
              // The caller waiting on this completion is faulted before the exception is rethrown.
              // The gate is still released in the finally block.
              completion!.TrySetException(ex);
              throw;
            }
          }
        }
        finally
        {
          Interlocked.Exchange(ref _startGate, 0);
        }

        // This check runs after the gate is released, so a request that arrived during the release
        // is picked up here.
        lock (_startRequestLock)
        {
          if (!_startRequested)
            return;
        }
      }
    }

    private Task<Solution> StartInternal(System.Threading.CancellationTokenSource? source, SolutionMode mode)
    {
      // Any running solution is cancelled before the next one is created.
      Stop();
      var task = CreateSolution(source, mode);
      var state = State;
      if (task.Token.IsCancellationRequested) // it is in fact cancelled!!
      {
        State = new ServerState(state.CurrentlyRunning ?? state.MostRecentlyCompleted, task, SolutionPhase.Cancelled);
        return Task.FromCanceled<Solution>(task.Token);
      }
      // When there is nothing to compute, the solution is completed synchronously without a
      // background task.
      if (task.ComputableCount == 0)
      {
        State = new ServerState(task, null, SolutionPhase.Completed);
        task.Complete();
        return Task.FromResult(task);
      }
      // A newer solution is already running, so this older one is dropped.
      if (state.CurrentlyRunning is not null && state.CurrentlyRunning.Id > task.Id)
      {
        task.Cancel();
        return Task.FromCanceled<Solution>(task.Token);
      }
      State = new ServerState(state.CurrentlyRunning ?? state.MostRecentlyCompleted, task, SolutionPhase.Running);
      // The State setter ignores older ids. If the state did not take this task, a newer solution
      // has won the race.
      if (!ReferenceEquals(State.CurrentlyRunning, task))
      {
        Logger.Add(Level.Error, $"Solution '{task.Id}' was superseded by '{State.RelevantId}' before it could start.");
        task.Cancel();
        return Task.FromCanceled<Solution>(task.Token);
      }
      return Task.Run(() =>
      {
        StartSolution(task);
        return task;
      });
    }

    private Solution CreateSolution(System.Threading.CancellationTokenSource? source, SolutionMode mode)
    {      
      // Ids are taken even when solutions are disabled, so every request gets a distinct id.
      var id = SolutionId.Next;
      if (!_enable)
      {
        var dummySolution = new Solution(Document, id, source, mode);
        dummySolution.Cancel();
        return dummySolution;
      }

      OnSolutionAboutToStart(id);

      // We must expire delayed objects prior to running solution, otherwise delayed objects will be uniquely evaluated at different stages then the rest of the document,
      // which violates solution integrity, ultimately because the delayed objects will end up on a later solution.

      ExpireDelayedObjects();
      ExpireCancelledAndFaultedObjects();

      var solution = new Solution(Document, id, source, mode);
      Logger.Add(Level.Info, $"Solution '{solution.Id}' created.");
      return solution;
    }

    /// <summary>
    /// Raises the started event, then runs the solution.
    /// </summary>
    /// <param name="solution"></param>
    private void StartSolution(Solution solution)
    {
      try
      {
        OnSolutionStarted(solution);
      }
      catch (Exception ex)
      {
        solution.Fault();
        OnSolutionException(solution, ex);
        OnSolutionStopped(solution);
        return;
      }
      RunSolution(solution);
    }

    private void RunSolution(Solution solution)
    {
      // The source may have been cancelled between creation and the background start. In that case
      // the run is skipped and the cancelled and stopped events are still raised.
      if (solution.Source.IsCancellationRequested)
      {
        Logger.Add(Level.Info, $"Solution '{solution.Id}' cancelled before it could get started.");
        State = new ServerState(solution, null, SolutionPhase.Cancelled);
        OnSolutionCancelled(solution);
        OnSolutionStopped(solution);
        return;
      }

      solution.Run();

      using (Logger.MeasureSpan($"Solution {solution.Id}"))
        try
        {
          // Pins are computed before the other computable objects.
          if (!solution._pins.IsNullOrEmpty())
            for (int i = 0; i < solution._pins.Length; ++i)
              ((IDocumentObject)solution._pins[i]).Compute(solution, CallStack.Empty);

          foreach (var (source, computable) in solution._computable)
            if (computable)
              switch (source.Phase)
              {
                case Phase.Expired:
                case Phase.Faulted:
                case Phase.Cancelled:
                  source.Compute(solution, CallStack.Empty);
                  break;

                case Phase.Computing:
                  source.Compute(solution, CallStack.Empty);
                  break;

                default:
                  break;
              }

          solution.End();
        }
        catch (Exception ex)
        {
          if (ex.IsCancellationException())
          {
            solution.Cancel();
          }
          else
          {
            Logger.Add(Level.Info, $"Solution {solution.Id} cancelled due to system exception.");
            solution.Fault();
            OnSolutionException(solution, ex);
          }
        }
        finally
        {
          // SolutionCancelled and SolutionComplete are mutually exclusive; either the solution is cancelled or completed, never both, and never neither.
          if (solution.Token.IsCancellationRequested)
          {
            Logger.Add(Level.Info, $"Solution '{solution.Id}' cancelled.");
            solution.Cancel();
            OnSolutionCancelled(solution);
            // The state is updated after the event handlers run, so handlers still see the earlier
            // state.
            State = new ServerState(solution, null, SolutionPhase.Cancelled);
          }
          else
          {
            Logger.Add(Level.Info, $"Solution '{solution.Id}' completed successfully.");
            solution.Complete();
            OnSolutionCompleted(solution);
            State = new ServerState(solution, null, SolutionPhase.Completed);
          }
          OnSolutionStopped(solution);
          // Both branches set a phase at or after Completed, so the record constructor accepts the
          // solution.
          _history.Add(new SolutionRecord(solution));
          // Objects queued during the run are served by a fresh solution started about 1 ms later.
          if (!_delayList.IsEmpty) // start delayed solutions
            new DelayedMethod(() =>
            {
              if (_delayList.IsEmpty)
                return;
              Logger.Add(Level.Event, $"{nameof(RunSolution)}({solution.Id}) completed and found a delayed solution waiting.");
              Start();
            }, TimeSpan.FromMilliseconds(1), int.MaxValue, true);
        }
    }
  }
}
