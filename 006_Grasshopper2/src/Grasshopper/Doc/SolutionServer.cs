using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grasshopper.Collections;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Rhino;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Owns the solution lifecycle of one document: creates numbered solutions, keeps at most one
  /// running, cancels the loser when ids compete, and records finished runs in a bounded history.
  /// </summary>
  public class SolutionServer
  {
    public SolutionServer(Document document)
    {
      // A server without a document cannot build solutions, so null is rejected at construction.
      Document = document ?? throw new ArgumentNullException(nameof(document));
    }

    #region [Events]
    public event EventHandler<SolutionIdEventArgs> SolutionAboutToStart;

    public event EventHandler<SolutionEventArgs> SolutionStarted;

    public event EventHandler<SolutionEventArgs> SolutionStopped;

    public event EventHandler<SolutionEventArgs> SolutionCancelled;

    public event EventHandler<SolutionEventArgs> SolutionCompleted;

    public event EventHandler<SolutionExceptionEventArgs> SolutionFaulted;

    private void OnSolutionAboutToStart(SolutionId solutionId)
    {
      SolutionAboutToStart?.Invoke(this, new SolutionIdEventArgs(Document, solutionId));
    }

    private void OnSolutionStarted(Solution solution)
    {
      SolutionStarted?.Invoke(this, new SolutionEventArgs(solution));
    }

    private void OnSolutionStopped(Solution solution)
    {
      SolutionStopped?.Invoke(this, new SolutionEventArgs(solution));
    }

    private void OnSolutionCancelled(Solution solution)
    {
      SolutionCancelled?.Invoke(this, new SolutionEventArgs(solution));
    }

    private void OnSolutionCompleted(Solution solution)
    {
      SolutionCompleted?.Invoke(this, new SolutionEventArgs(solution));

      // Uses the active Rhino document, not one tied to this server, so the redraw targets
      // whatever document is active when the solution completes.
      if (_triggerViewportUpdatesOnCompletedSolution)
        RhinoDoc.ActiveDoc.Redraw(true, true, true);
    }

    private void OnSolutionException(Solution solution, Exception exception)
    {
      SolutionFaulted?.Invoke(this, new SolutionExceptionEventArgs(solution, exception));
    }
    #endregion

    /// <summary>
    /// Maximum number of solutions to keep in history.
    /// </summary>
    public const int MaximumHistoryCount = 8192;

    /// <summary>
    /// An incrementing number that stores how many attempts there have been to start a new solution.
    /// </summary>
    private int _expirationCounter;

    /// <summary>
    /// The last N solutions that ran, for analysis purposes only ;)
    /// </summary>
    private readonly CircularArray<SolutionRecord> _history = new CircularArray<SolutionRecord>(MaximumHistoryCount);

    /// <summary>
    /// Holds a value tagged with the solution that produced it; updates from older or equal ids are
    /// ignored so stale results cannot overwrite newer ones.
    /// </summary>
    internal sealed class SolutionValue<T>
    {
      private readonly T _value;

      public SolutionValue()
      {
        Identifier = SolutionId.None;
        _value     = default;
      }

      public SolutionValue(SolutionId initialId, T initialValue)
      {
        Identifier = initialId;
        _value     = initialValue;
      }

      public SolutionId Identifier { get; }

      public T Value => _value;

      public SolutionValue<T> Update(SolutionId identifier, T value)
      {
        // Strictly greater: an update carrying the same id as the current value returns the
        // existing instance unchanged.
        if (identifier > Identifier)
          return new SolutionValue<T>(identifier, value);
        return this;
      }
    }

    /// <summary>
    /// Starts signalled so solutions are not blocked until an expiration block begins.
    /// </summary>
    private readonly ManualResetEventSlim _expirationBlock = new ManualResetEventSlim(true);
    private readonly object               _solutionLock    = new object();
    private readonly List<IDocumentObject> _delayedList    = new List<IDocumentObject>();

    /// <summary>
    /// State of the document's current solution.
    /// </summary>
    public SolutionState State
    {
      get
      {
        lock (_solutionLock)
        {
          // A running solution takes precedence over any completed state, and with neither the
          // document reports that a solution is required.
          if (CurrentlyRunning != null)
            return SolutionState.Running;

          Solution completed = MostRecentlyCompleted;
          if (completed != null)
            return completed.State;

          return SolutionState.Required;
        }
      }
    }

    /// <summary>
    /// An up-to-date reference to the document's latest completed solution.
    /// </summary>
    public Solution MostRecentlyCompleted { get; private set; }

    /// <summary>
    /// An up-to-date reference to the document's solution that is currently running.
    /// </summary>
    public Solution CurrentlyRunning { get; private set; }

    private bool AssignCurrentlyRunning(Solution solution)
    {
      if (solution   == null) throw new ArgumentNullException(nameof(solution));
      // Only fresh solutions may compete for the running slot; one already started or finished
      // would corrupt the state tracking.
      if (solution.State != SolutionState.Required)
        throw new ArgumentException(
          "Only solution with state 'Required' may be assigned to the currently running field.");

      lock (_solutionLock)
      {
        Solution current = CurrentlyRunning;
        if (current != null)
        {
          // Only the Solution with the higher id wins.
          if (current.Id >= solution.Id)
            return false;

          // The superseded solution is cancelled and unsubscribed before the new one is installed,
          // so its later state changes cannot clear the new CurrentlyRunning.
          current.Cancelled();
          current.StateChanged -= SolutionStateChanged;
        }

        solution.StateChanged += SolutionStateChanged;
        CurrentlyRunning      = solution;
        return true;
      }
    }

    private void SolutionStateChanged(object sender, BeforeAfterEventArgs<Solution, SolutionState> e)
    {
      lock (_solutionLock)
      {
        if (e.New == SolutionState.Completed ||
            e.New == SolutionState.Cancelled ||
            e.New == SolutionState.Faulted)
        {
          // Any terminal state ends tracking; the handler detaches so each solution reports
          // completion here at most once.
          e.Owner.StateChanged -= SolutionStateChanged;

          // A solution that was already replaced must not clear the slot now held by its
          // successor.
          if (ReferenceEquals(CurrentlyRunning, e.Owner))
          {
            CurrentlyRunning     = null;
            MostRecentlyCompleted = e.Owner;
          }
        }
      }
    }

    private static bool _enable = true;

    /// <summary>
    /// Gets a value indicating whether this document should calculate during document modifications.
    /// </summary>
    public static bool EnableSolutions
    {
      get { return _enable; }
      set
      {
        // Setting the same value raises no EnabledChanged event.
        if (_enable == value) return;

        _enable = value;
        EnabledChanged?.Invoke(null, EventArgs.Empty);
      }
    }
    public static event EventHandler EnabledChanged;

    // Mark this as 'true' to test alternate visualisation techniques.
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool _triggerViewportUpdatesOnCompletedSolution = false;

    /// <summary>
    /// Issues a request for the document solution, but does not expire it.
    /// This way, you avoid recursion problems. This method should be called
    /// during a solution, otherwise it will have no effect.
    /// </summary>
    /// <param name="obj"></param>
    public void DelayedExpire(IDocumentObject obj)
    {
      Solution current = CurrentlyRunning;
      if (current == null)
      {
        // A delayed expire outside of solution will cause wonky solution indexing.
        // Make sure the object really expires, and trigger a solution.
        Logger.Add(Level.Event, "DelayedExpire() called without a current solution.");
        obj.Expire();
        Start();
      }
      else
      {
        // Expirations requested early in a run are queued for the next solution; past the
        // threshold a new solution is started as well so the request is not left waiting.
        TimeSpan age = current.Age;
        // A solution running for more than half a second is no longer in this pass.
        if (age.TotalSeconds > 0.5)
        {
          Logger.Add(Level.Event, $"{nameof(DelayedExpire)}() called during solution {current.Id} which is already {(int)age.TotalMilliseconds}ms old.");
          AddToDelayedList(obj);
          Start();
        }
        else
        {
          AddToDelayedList(obj);
          Logger.Add(Level.Event, $"{nameof(DelayedExpire)}() called during solution {current.Id} which is only {age.Milliseconds}ms old.");
        }
      }
    }

    public void ReleaseExpirationBlock()
    {
      // Forces the block open regardless of nesting depth, discarding any outstanding Begin calls.
      _expirationCounter = 0;
      _expirationBlock.Set();
    }

    internal void BeginExpirationBlock()
    {
      // The running solution is stopped before blocking so no computation overlaps the block.
      Stop();
      // Only the first nested Begin closes the gate; later ones just deepen the count.
      if (Interlocked.Increment(ref _expirationCounter) == 1)
      {
        _expirationBlock.Reset();
      }
    }

    internal void EndExpirationBlock()
    {
      int counter = Interlocked.Decrement(ref _expirationCounter);
      // Only the outermost End reopens the gate.
      if (counter == 0)
      {
        _expirationBlock.Set();
      }
      else if (counter < 0)
      {
        Logger.Add(Level.Error, "Negative expiration counter: " + counter);
        // Recovers from unbalanced End calls by resetting to an open state instead of leaving the
        // counter negative.
        _expirationCounter = 0;
        _expirationBlock.Set();
      }
    }

    private int ExpireCancelledAndFaultedObjects()
    {
      return ExpireCancelledAndFaultedObjects(Document.Objects.ActiveObjects);
    }

    private int ExpireCancelledAndFaultedObjects(IEnumerable<IDocumentObject> objects)
    {
      int expired = 0;
      foreach (IDocumentObject component in objects)
      {
        // Objects left cancelled or faulted by an earlier run would otherwise be skipped, since
        // only expired objects are computed.
        switch (component.State.Phase)
        {
          case Phase.Cancelled:
          case Phase.Faulted:
            component.Expire();
            expired++;
            break;
        }
      }
      return expired;
    }

    private void ClearDelayedList()
    {
      IDocumentObject[] delayedObjects;
      lock (_solutionLock)
      {
        // The list is copied and emptied under the lock, then expired outside it, so Expire
        // callbacks that reach back into this server do not run while the lock is held.
        delayedObjects = _delayedList.ToArray();
        _delayedList.Clear();
      }
      foreach (var obj in delayedObjects)
        obj.Expire();
    }

    private void AddToDelayedList(IDocumentObject obj)
    {
      lock (_solutionLock)
      {
        // Reference comparison keeps each object in the list at most once, however many times it
        // is requested.
        foreach (IDocumentObject delayedObject in _delayedList)
          if (ReferenceEquals(delayedObject, obj))
            return;
        _delayedList.Add(obj);
      }
    }

    /// <summary>
    /// Document that is being solved.
    /// </summary>
    internal Document Document { get; }

    /// <summary>
    /// Stops a running solution.
    /// </summary>
    public void Stop()
    {
      lock (_solutionLock)
      {
        Solution running = CurrentlyRunning;
        if (running == null) 
          return;

        // Solutions already in a terminal state are left alone so they are not cancelled twice.
        switch (running.State)
        {
          case SolutionState.Cancelled:
          case SolutionState.Completed:
          case SolutionState.Faulted:
            break;
          default:
            running.Cancelled();
            Logger.Add(Level.Info, $"In progress solution '{running.Id}' cancelled.");
            break;
        }
      }
    }

    /// <summary>
    /// Starts solving all components in a specific document.
    /// </summary>
    public Solution StartWait()
    {
      return StartWait(null);
    }

    /// <summary>
    /// Starts solving all components in a specific document.
    /// </summary>
    /// <param name="source">Optional cancellation source.</param>
    public Solution StartWait(CancellationTokenSource source)
    {
      Solution solution = CreateSolution(source);
      // A disabled or pre-cancelled solution is returned as is without running.
      if (solution.Token.IsCancellationRequested)
        return solution;

      StartSolution(solution);
      return solution;
    }

    /// <summary>
    /// Starts solving all components in a specific document.
    /// </summary>
    public Task<Solution> Start()
    {
      return Start(null);
    }

    /// <summary>
    /// Starts solving all components in a specific document.
    /// </summary>
    /// <param name="source">Optional cancellation source.</param>
    public Task<Solution> Start(CancellationTokenSource source)
    {
      Solution solution = CreateSolution(source);
      if (solution.Token.IsCancellationRequested)
        return Task.FromCanceled<Solution>(solution.Token);

      return Task.Run(() =>
      {
        StartSolution(solution);
        return solution;
      });
    }

    private Solution CreateSolution(CancellationTokenSource source)
    {
      // The id is taken before the disabled check, so ids are consumed even when solutions are
      // disabled.
      SolutionId solutionId = SolutionId.Next;
      // Return a cancelled solution immediately.
      if (!_enable)
      {
        var solution = new Solution(Document, solutionId, source);
        solution.Cancelled();
        return solution;
      }

      // Ensure all objects that should be expired are really expired.
      ClearDelayedList();

      ExpireCancelledAndFaultedObjects();
      OnSolutionAboutToStart(solutionId);

      // Blocks the caller while an expiration block is open; events above fire before this wait.
      _expirationBlock.Wait();

      // Only lock the solution assignment phase, to ensure no double solutions can be started on the same document.
      Solution newSolution;
      lock (_solutionLock)
      {
        newSolution = new Solution(Document, solutionId, source);
        Logger.Add(Level.Info, $"Solution '{newSolution.Id}' created.");

        // With nothing to compute the solution completes at once and never occupies the running
        // slot.
        if (newSolution.ComputableCount == 0)
          newSolution.Completed();
        else if (!AssignCurrentlyRunning(newSolution))
          newSolution.Cancelled();
      }

      return newSolution;
    }

    private void StartSolution(Solution solution)
    {
      // Fire the 'SolutionStarted' event safely.
      try
      {
        OnSolutionStarted(solution);
      }
      catch (Exception e)
      {
        // A throwing SolutionStarted handler faults the solution, and it never runs.
        solution.Faulted();
        OnSolutionException(solution, e);

        OnSolutionStopped(solution);
        return;
      }

      RunSolution(solution);
    }

    private void RunSolution(Solution solution)
    {
      // Checks the caller's source only, so cancellation requested between creation and start
      // skips the run.
      if (solution.Source.IsCancellationRequested)
      {
        Logger.Add(Level.Info, $"Solution '{solution.Id}' cancelled before it could get started.");
        solution.Cancelled();
        OnSolutionCancelled(solution);
        OnSolutionStopped(solution);
        _history.Add(new SolutionRecord(solution));
        return;
      }

      solution.Running();
      using (Logger.MeasureSpan($"Solution {solution.Id}"))
      {
        try
        {
          // Compute collector objects first.
          if (!solution._pins.IsNullOrEmpty())
            for (int i = 0; i < solution._pins.Length; ++i)
              solution._pins[i].Compute(solution, CallStack.Empty);

          // Compute all objects in order of appearance.
          // You cannot trust the objects to be good citizens and check for cancellation.
          foreach ((IDocumentObject obj, bool solve) in solution._computable)
          {
            // Only compute objects that should be computed and are actually expired.
            // The object may not have expired if it has been registered in a prior
            // expire block.
            if (solve && obj.Phase == Phase.Expired)
              obj.Compute(solution, CallStack.Empty);
          }

          solution.Ending();
        }
        catch (Exception e)
        {
          if (e.IsCancellationException())
            solution.Cancelled();
          else
          {
            Logger.Add(Level.Info, $"Solution {solution.Id} cancelled due to system exception.");
            solution.Faulted();
            OnSolutionException(solution, e);
          }
        }
        finally
        {
          // This decides the final reported outcome; a solution marked faulted above keeps that
          // state, otherwise it is reported as either cancelled or completed.
          if (solution.State == SolutionState.Faulted)
          {
            Logger.Add(Level.Info, $"Solution '{solution.Id}' faulted.");
          }
          else if (solution.Token.IsCancellationRequested)
          {
            Logger.Add(Level.Info, $"Solution '{solution.Id}' cancelled.");
            solution.Cancelled();
            OnSolutionCancelled(solution);
          }
          else
          {
            Logger.Add(Level.Info, $"Solution '{solution.Id}' cancelled upon assignment.");
            solution.Completed();
            OnSolutionCompleted(solution);
          }
          OnSolutionStopped(solution);

          // We have a record of this solution.
          _history.Add(new SolutionRecord(solution));

          // Read without the lock; a request arriving after this check waits for the next solution
          // to pick it up.
          if (_delayedList.Count > 0)
          {
            // If this solution was not superseded, we can go on to the next.
            if (ReferenceEquals(MostRecentlyCompleted, solution) || MostRecentlyCompleted == null)
              new DelayedMethod(() =>
              {
                Logger.Add(Level.Event, $"{nameof(RunSolution)}({solution.Id}) completed and found a delayed solution waiting.");
                Start();
              }, 5);
          }
        }
      }
    }
  }
}
