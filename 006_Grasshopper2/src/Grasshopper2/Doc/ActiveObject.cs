/*
 * Tracks an object's place in a solution as an ObjectSolutionState held behind a private lock, and
 * turns each accepted phase change into progress updates and, for Completed or Faulted, a
 * background display rebuild. Compute filters out cancelled or stale calls, reuses cached results,
 * waits on a computation with the same id already in flight, or hands off to ComputeAndAssign.
 * ComputeAndAssign runs ComputeInternal and records Completed, Faulted or Cancelled. Expire moves
 * the state to Expired, stops the document solution and pushes expiry downstream. A display cache
 * is only accepted when it was built for the current solution id, and parameters may draw it with
 * a colour override.
 */
using Grasshopper2.Display;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Base class for any object that participates in a solution.
  /// </summary>
  public abstract class ActiveObject : DocumentObject
  {
    #region Fields
    /// <summary>
    /// Guards the read-compare-write of _state in SetState and the assignment of DisplayCache, so a
    /// transition check and its write cannot interleave with another thread's.
    /// </summary>
    private readonly object _solutionLock = new();
    /// <summary>
    /// Stays null until the first accepted SetState; State reports ObjectSolutionState.Initial
    /// until then.
    /// </summary>
    private ObjectSolutionState? _state;

    /// <summary>
    /// Cache for GuiseOverride: the colour and input guises last seen, plus the guises derived from
    /// them, so the derived guises are rebuilt only when either reference changes.
    /// </summary>
    private Colour? _overrideColour;
    private Display.Guises? _overrideGuises;
    private Display.Guises? _overrideModified;

    /// <summary>
    /// Tri-state values for _hasDisplayLogic; DisplayUnknown means the reflection check has not run
    /// yet.
    /// </summary>
    private const byte DisplayInert = 0;
    private const byte DisplayActive = 1;
    private const byte DisplayUnknown = 255;
    #endregion

    #region Constructor

    /// <summary>
    /// Constructs a new active object.
    /// </summary>
    protected ActiveObject(Nomen nomen) : base(nomen)
    {
    }

    /// <inheritdoc />
    protected ActiveObject(IReader reader) : base(reader)
    {
    }
    #endregion

    #region Properties
    public override ObjectSolutionState State => _state ?? ObjectSolutionState.Initial;

    // No one should ever have to call it, but it's there for emergency fallbacks.
    internal static bool OverrideState(ActiveObject obj, ObjectSolutionState state)
    {
      // Goes through the same transition checks as any internal change, so it cannot force a
      // rollback; false means null or a refused transition.
      return obj.SetState(state);
    }

    /// <summary>
    /// Returns true when the state was applied, or when current id, process id and phase already
    /// match. Returns false on null or a refused transition. Phase side effects run only after an
    /// accepted change.
    /// </summary>
    private bool SetState(ObjectSolutionState? newState)
    {
      if (newState is null)
        return false;

      // Irrelevant is rejected here with an ArgumentException before IsAllowedPhaseTransition,
      // which would throw a LoggedException for it.
      if (newState.Phase == Phase.Irrelevant)
        throw new ArgumentException("Phase.Irrelevant is not allowed when calling ActiveObject.SetState().");

      lock (_solutionLock)
      {
        var oldState = State;
        // When only the relevant id differs, _state is not replaced, so the stored relevant id
        // keeps its old value.
        if (oldState.CurrentId == newState.CurrentId && oldState.ProcessId == newState.ProcessId && oldState.Phase == newState.Phase)
          return true;  // Nothing actually changed (likely just a new relevant id.)

        if (!IsAllowedPhaseTransition(oldState.Phase, oldState.RelevantId, newState.Phase, newState.RelevantId))
          return false;  // Transition not allowed, silent nop as we're likely in a race condition.

        _state = newState;
      }

      // The switch uses newState rather than State, so its progress and display work reflect this
      // call's phase even if another thread has replaced _state after the lock was released.
      switch (newState.Phase)
      {
        case Phase.Expired:
          SetProgressPercentage(0);
          break;
        case Phase.Computing:
          SetProgressPercentage(1);
          break;
        case Phase.Cancelled:
          SetProgressPercentage(100);
          break;
        case Phase.Completed:
        case Phase.Faulted:
          // The display is rebuilt on a thread-pool task from newState.Data. BeginDisplayUpdate is
          // matched by exactly one EndDisplayUpdate: in the task's finally once it runs, or in the
          // catch if Task.Run itself throws.
          if (DisplayCapable && HasDisplayLogic)
          {
            DocumentDisplay? display = Document?.Display;
            display?.BeginDisplayUpdate();
            try
            {
              Task.Run(() =>
              {
                try
                {
                  UpdateDisplay(newState.Data, display?.CurrentRuleSet, CancellationToken.None);
                }
                finally
                {
                  display?.EndDisplayUpdate();
                }
              });
            }
            catch
            {
              display?.EndDisplayUpdate();
              throw;
            }
          }
          SetProgressPercentage(100);
          break;
      }
      return true;
    }

    /// <summary>
    /// Determines whether a phase transition is one that is allowed, or whether it's an attempt to roll things back.
    /// No phase can ever transition to any other phase of an earlier solution id. Meaning that 'Computing > Completed' are
    /// the only allowed phase transition as long as the id remains the same.
    /// As a special case, everything can transition to Expired, hence this phase can appear multiple times in a solution id.
    /// </summary>
    private static bool IsAllowedPhaseTransition(Phase phase1, SolutionId id1, Phase phase2, SolutionId id2)
    {
      if (phase1 == Phase.Irrelevant || phase2 == Phase.Irrelevant)
        throw new LoggedException("ActiveObject.IsAllowedPhaseTransition()", "Irrelevant phases may never be modified or assigned.");

      // Any phase except Expired may move to Expired regardless of ids; Expired to Expired returns
      // false rather than throwing.
      if (phase2 == Phase.Expired)
        return phase1 != Phase.Expired;

      // Example: Completed at id 4 to Computing at id 5 is allowed, but Computing at 5 to
      // Completed at 4 is refused.
      if (id1 < id2)
        return true;  // Most recent id is the second one.

      if (id2 < id1)
        return false;  // Most recent id is the first one. No operation should ever go back in time.

      // At this stage we know that id1 and id2 are equal. It should
      // never be Faulted > Completed or similar and phases can never
      // move backwards in this way.
      if (phase1 == phase2)
        throw new LoggedException("ActiveObject.IsAllowedPhaseTransition()", $"A valid phase transition must in some way change the state (phase:{phase1}, id:{id1}).");

      // With equal ids only Expired and Computing may move on, so Computing to Completed and
      // Expired to Computing pass, while Completed to Faulted returns false.
      switch (phase1)
      {
        case Phase.Expired:
          return true;
        case Phase.Computing:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Only a real transition into Expired triggers the stop, notification, display expiry and
    /// downstream expiry. If the object was already Expired or the transition was refused, an
    /// object with InputParameterAttributes forwards the expiry to its parent instead.
    /// </summary>
    public sealed override void Expire()
    {
      var state = State;
      if (state.Phase != Phase.Expired && SetState(state.Expire()))
      {
        Document?.Solution.Stop();
        OnExpired();
        ExpireDisplay();
        ExpireAllRecipients();
      }
      else if (Attributes is InputParameterAttributes)
        ParentObject?.Expire();
    }

    /// <summary>
    /// Expires all downstream recipients who are supposed to become co-expired.
    /// </summary>
    protected virtual void ExpireAllRecipients()
    {
      // For ActiveObject recipients the recursion ends where a recipient is already Expired, since
      // its Expire then skips the propagation branch.
      Document? doc = Document;
      if (doc is null)
        return;

      IObjectConnectivity? connectivity = Connectivity;
      if (connectivity is null || connectivity.OutputCount == 0)
        return;

      foreach (Guid recipient_id in connectivity.Outputs)
      {
        // Ids that no longer resolve in the document are skipped.
        IDocumentObject? recipient = doc.Objects.Find(recipient_id);
        if (recipient is not null)
          recipient.Expire();
      }
    }

    /// <summary>
    /// Override to perform the actual computation of this object.
    /// </summary>
    protected abstract SolutionData ComputeInternal(Solution solution, CallStack stack);

    /// <summary>
    /// Order of checks: a cancelled token or an id older than the current one returns empty data
    /// without touching state. Under the lock, an id older than the relevant id cancels the whole
    /// solution and throws. Otherwise the phase decides between reusing data, waiting or computing.
    /// </summary>
    public sealed override SolutionData Compute(Solution solution, CallStack stack)
    {
      if (solution.Token.IsCancellationRequested)
        return SolutionData.Empty(solution.Id);

      if (solution.Id < State.CurrentId)
      {
        Logger.Add(Level.Error, "Compute() was called with an older solution id than the existing one.");
        return SolutionData.Empty(solution.Id);
      }

      bool spin = false;
      // State is captured before the lock is taken, so the switch below works on this snapshot,
      // and the spin loop compares against it.
      ObjectSolutionState state = State;
      lock (_solutionLock)
      {
        if (solution.Id < state.RelevantId)
        {
          Logger.Add(Level.Warning, $"{nameof(Compute)}({solution.Id}, stack) called while local solution is already at ({state.RelevantId}).");
          solution.Cancel();
          throw new OperationCanceledException("An old solution tried to muscle in on a newer one.", solution.Token);
        }

        switch (state.Phase)
        {
          case Phase.Completed:
            return state.Data;
          case Phase.Faulted:
          case Phase.Cancelled:
            // Faulted or Cancelled data is reused only when produced by this same solution; a
            // leftover from an earlier one falls through to a fresh compute.
            if (state.ProcessId == solution.Id)
              return state.Data;
            Logger.Add(Level.Warning, $"{nameof(Compute)}({solution.Id}, stack) found a left-over {state.Phase} phase from ({state.ProcessId}), computing anew.");
            break;
          case Phase.Computing:
            // Example: while Computing with relevant id 7, solution 6 throws, solution 8 logs and
            // computes over the running one, and solution 7 waits for it.
            if (state.RelevantId > solution.Id)
            {
              string fail = $"{nameof(Compute)}({solution.Id}, CallStack) called while already computing ({state.ProcessId}).";
              Logger.Add(Level.Error, fail);
              solution.Cancel();
              throw new OperationCanceledException("A newer solution has already started.", solution.Token);
            }
            if (state.RelevantId < solution.Id)
            {
              string warn = $"{nameof(Compute)}({solution.Id}, CallStack) called while still computing ({state.ProcessId}), taking over.";
              Logger.Add(Level.Warning, warn);
              break;
            }

            // Set the flag, but the code to spin awaiting result should be
            // out of the lock to avoid deadlocks on state update.
            spin = true;
            break;
          case Phase.Expired:
            break;
          default:
            Logger.Add(Level.Error, $"{nameof(Compute)}({solution.Id}, stack) local state has an invalid phase: {state.Phase}.");
            return SolutionData.Empty(solution.Id);
        }
      }

      // Polls once a millisecond until the current id reaches this solution's id. It then returns
      // that data even when cancelled or faulted, only logging those cases. If the observed
      // process or current id changes to something else, this solution is cancelled. A cancelled
      // token ends the wait by throwing.
      if (spin)
      {
        while (true)
        {
          solution.Token.ThrowIfCancellationRequested();

          ObjectSolutionState newState = State;
          if (newState.CurrentId == solution.Id)
          {
            if (newState.Phase == Phase.Cancelled)
            {
              string msg = $"{nameof(Compute)}({solution.Id}, stack) spinning while already cancelled ({newState.ProcessId}).";
              Logger.Add(Level.Error, msg);
            }
            else if (newState.Phase == Phase.Faulted)
            {
              string msg = $"{nameof(Compute)}({solution.Id}, stack) spinning while already faulted ({newState.ProcessId}).";
              Logger.Add(Level.Error, msg);
            }

            return newState.Data;
          }

          if (newState.ProcessId != state.ProcessId || newState.CurrentId != state.CurrentId)
          {
            string msg = $"{nameof(Compute)}({solution.Id}, stack) spinning while already computing ({newState.ProcessId}).";
            Logger.Add(Level.Error, msg);
            solution.Cancel();
            throw new OperationCanceledException("A newer solution is already running.", solution.Token);
          }
          Thread.Sleep(1);
        }
      }

      return ComputeAndAssign(state, solution, stack);
    }

    /// <summary>
    /// Disabled objects complete with empty data without calling ComputeInternal. Otherwise the
    /// state passes through Computing, then ends as Completed, Faulted or Cancelled depending on
    /// the outcome.
    /// </summary>
    private SolutionData ComputeAndAssign(ObjectSolutionState state, Solution solution, CallStack stack)
    {
      if (Activity == ObjectActivity.Disabled)
      {
        state = state.Complete(SolutionData.Empty(solution.Id));
      }
      else
      {
        try
        {
          solution.BeginSolvingObject(this);
          state = state.Compute(solution.Id);
          // Publishing Computing before ComputeInternal lets concurrent Compute calls with the
          // same id spin and wait instead of computing a second time.
          SetState(state);
          // A null result becomes an exception that the general catch records as a fault.
          SolutionData result = ComputeInternal(solution, stack) ?? throw new NullReferenceException(
            $"{nameof(ActiveObject)}.{nameof(Compute)}(" +
            $"{nameof(Solution)}, " +
            $"{nameof(CancellationToken)}) " +
            $"must either return non-null {nameof(SolutionData)} or throw.");

          state = state.Complete(result);
        }
        catch (EntryPointNotFoundException ex)
        {
          Logger.Add(Level.Error, "EntryPointNotFoundException: " + ex.TargetSite.Name);
          Logger.Add(ex);

          // Faults from missing entry points carry a readable message: the required Rhino version
          // when one can be extracted, otherwise a generic mismatch text.
          if (ex.ExtractRhinoVersion(out int major, out int minor))
            state = state.Fault(solution.Id, new MessageException($"Rhino {major}.{minor} Required", $"This object requires Rhino {major}.{minor} or later.", null));
          else
            state = state.Fault(solution.Id, new MessageException("Version Mismatch", "This object reqiures a method which doesn't exist. This is probably an installation failure.", null));
        }
        catch (Exception ex)
        {
          // Any exception raised once cancellation was requested, or that is itself a
          // cancellation, is recorded as Cancelled rather than Faulted.
          if (solution.Token.IsCancellationRequested || ex.IsCancellationException())
            state = state.Cancel(solution.Id);
          else
            state = state.Fault(solution.Id, ex);
        }
      }
      solution.EndSolvingObject(this);

      // A successful result that arrives after cancellation is never stored; the throw leaves the
      // published Computing state in place.
      if (state.Phase == Phase.Completed)
      {
        if (solution.Token.IsCancellationRequested)
          solution.Token.ThrowIfCancellationRequested();
      }

      SetState(state); // Throwing could safely leave busy state.
      return state.Data;
    }
    /// <summary>
    /// Reads the flag from FoundingObject's document rather than this object's own; false when
    /// there is no document.
    /// </summary>
    private bool OnlySelectedDisplay
    {
      get
      {
        DocumentDisplay? display = FoundingObject.Document?.Display;
        return display?.OnlySelected ?? false;
      }
    }

    /// <summary>
    /// Only parameters with a ColourOverride get modified guises, built by recolouring the standard
    /// unresolved guise. The result is cached by reference identity of colour and guises, so
    /// repeated draws reuse one instance. A null override clears the cached guises.
    /// </summary>
    Guises GuiseOverride(Guises guises)
    {
      if (this is IParameter p)
      {
        Colour? c = p.ColourOverride;
        if (c is null)
        {
          _overrideGuises = null;
          _overrideModified = null;
          return guises;
        }
        if (ReferenceEquals(c, _overrideColour) && ReferenceEquals(guises, _overrideGuises))
          return _overrideModified!;
        _overrideColour = c;
        _overrideGuises = guises;
        _overrideModified = guises.WithStandard(guises.StandardUnresolved.WithColour(c.ToEto()));
        return _overrideModified;
      }
      return guises;
    }

    /// <inheritdoc />
    public override void UpdateDisplay(SolutionData data, DisplayRules rules, CancellationToken token)
    {
      // Objects that are not display capable, or that have no display logic, drop any existing
      // cache.
      if (!HasDisplayLogic || !DisplayCapable)
      {
        DisplayCache = null;
        return;
      }

      var bag = new DisplayBag(this, data.Id, rules);

      try
      {
        // Exceptions from PopulateDisplay are logged and swallowed, so whatever the bag holds
        // still becomes the cache.
        PopulateDisplay(data, bag, token);
      }
      catch (Exception e)
      {
        Logger.Add(e, $"{nameof(ActiveObject)}.{nameof(PopulateDisplay)}");
      }

      DisplayCache? cache = null;
      // The id is checked twice. The first check avoids building a cache for stale data; the
      // second, under the lock, stops a stale build from replacing a newer cache if State moved on
      // during PopulateDisplay.
      if (State.CurrentId == data.Id)
        cache = bag.ToCache();

      lock (_solutionLock)
      {
        if (State.CurrentId == data.Id)
          DisplayCache = cache; // Always assign, even if this is null.
      }

      // A redraw is requested even when the cache was not replaced.
      Document?.Display.UpdateDisplay();
    }

    /// <summary>
    /// Override to receive callback to assemble display.
    /// </summary>
    protected virtual void PopulateDisplay(SolutionData result, DisplayBag bag, CancellationToken token)
    {
    }

    /// <summary>
    /// Per-instance cache of the reflection check below, computed on first access only.
    /// </summary>
    private byte _hasDisplayLogic = DisplayUnknown;
    /// <summary>
    /// True if logic for computing active display is implemented.
    /// </summary>
    private bool HasDisplayLogic
    {
      get
      {
        if (_hasDisplayLogic == DisplayUnknown)
        {
          // Types that do not reimplement PopulateDisplay count as having no display logic, so
          // SetState and UpdateDisplay skip display work for them.
          if (GetType().IsReimplemented(typeof(ActiveObject), nameof(PopulateDisplay)))
            _hasDisplayLogic = DisplayActive;
          else
            _hasDisplayLogic = DisplayInert;
        }
        return _hasDisplayLogic == DisplayActive;
      }
    }

    /// <summary>
    /// Gets or sets the current display cache.
    /// </summary>
    public DisplayCache? DisplayCache { get; private set; }

    /// <inheritdoc />
    public override BoundingBox DisplayBounds()
    {
      // The property is copied to a local so a concurrent UpdateDisplay cannot swap it between the
      // null check and its use.
      DisplayCache? cache = DisplayCache;
      if (cache is null)
        return BoundingBox.Empty;

      return cache.Clipping;
    }

    /// <inheritdoc />
    public override void DisplayWires(Rhino.Display.DisplayPipeline pipeline, Guises guises, ref BoundingBox extents)
    {
      // The colour override applies unless the object is selected in normal display; with
      // only-selected display on, selected objects get it too.
      if (!Selected || OnlySelectedDisplay)
        guises = GuiseOverride(guises);

      DisplayCache? cache = DisplayCache;
      if (cache is not null)
      {
        cache.DrawWires(pipeline, guises);
        // Extents grows by the cache's clipping box, so the caller accumulates bounds over every
        // object drawn.
        extents.Union(cache.Clipping);
      }
    }

    /// <inheritdoc />
    public override void DisplayFaces(Rhino.Display.DisplayPipeline pipeline, Guises guises, ref BoundingBox extents)
    {
      if (!Selected || OnlySelectedDisplay)
        guises = GuiseOverride(guises);

      DisplayCache? cache = DisplayCache;
      if (cache is not null)
      {
        cache.DrawFaces(pipeline, guises);
        extents.Union(cache.Clipping);
      }
    }
    #endregion

    /// <inheritdoc />
    internal override long DisplayContentStamp()
    {
      // Combines cache id, expiring flag, selection and any parameter colour override with the 17
      // and 31 multiply-add scheme. Unchecked lets the arithmetic wrap instead of throwing, so any
      // change in these inputs usually changes the stamp, though collisions remain possible.
      DisplayCache? cache = DisplayCache;
      unchecked
      {
        long hash = 17;
        hash = hash * 31 + (cache?.Id ?? 0);
        hash = hash * 31 + (cache is not null && cache.IsExpiring ? 1 : 0);
        hash = hash * 31 + (Selected ? 1 : 0);
        if (this is IParameter p && p.ColourOverride is not null)
          hash = hash * 31 + p.ColourOverride.GetHashCode();
        return hash;
      }
    }
  }
}
