/*
 * Tracks each object's solution state as it moves through the phases Expired, Computing,
 * Completed, Faulted and Cancelled, and drives computation, expiry propagation and preview caching
 * from it. Compute compares the solution id with the stored state and then does one of three
 * things: returns cached data, waits for a running computation of the same solution, or calls
 * ComputeAndAssign. ComputeAndAssign publishes a Computing state, runs the subclass's
 * ComputeInternal and records completion, fault or cancellation. Every state change passes through
 * SetState, which applies IsAllowedPhaseTransition under _solutionLock. Expire cascades to
 * downstream objects, and preview drawing reads the cached preview, optionally recoloured by
 * ColourOverride.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Eto.Drawing;
using GrasshopperIO;
using Rhino.Display;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Rendering;
using Grasshopper.Scripting;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Colour.Displayers;
using Grasshopper.UI;

namespace Grasshopper.Doc
{
  public abstract class ActiveObject : DocumentObject
  {
    #region privates

    /// <summary>
    /// Guards every read-modify-write of _state. Compute holds it for the whole of
    /// ComputeAndAssign, including ComputeInternal. Monitor locks are re-entrant, so nested
    /// SetState and Expire calls on the same thread do not deadlock.
    /// </summary>
    private readonly object _solutionLock = new object();

    /// <summary>
    /// Stays null until the first successful SetState, and State reports
    /// ObjectSolutionState.Initial until then.
    /// </summary>
    private ObjectSolutionState _state;

    /// <summary>
    /// These three fields memoise SemblanceOverride: the colour and input semblances last seen,
    /// compared by reference, and the recoloured result.
    /// </summary>
    private Colour _overrideKey;
    private Semblances _overrideBase;
    private Semblances _overrideModified;

    #endregion privates

    protected ActiveObject(Nomen nomen) : base(nomen)
    {
    }

    public override ObjectSolutionState State
    {
      get => _state ?? ObjectSolutionState.Initial;
    }

    /// <summary>
    /// Gives other code in the assembly a way to force a state, under exactly the same rules and
    /// side effects as SetState.
    /// </summary>
    internal static bool OverrideState(ActiveObject obj, ObjectSolutionState state)
    {
      return obj.SetState(state);
    }

    /// <summary>
    /// Returns false for null or a rejected transition, and true when the state is applied or
    /// already equal. Progress and preview side effects run after the lock is released, so they are
    /// not serialised with other state changes.
    /// </summary>
    private bool SetState(ObjectSolutionState newState)
    {
      if (newState is null)
        return false;

      if (newState.Phase == Phase.Irrelevant)
        throw new ArgumentException($"{nameof(Phase.Irrelevant)} is not allowed when calling ActiveObject.{nameof(SetState)}().");

      lock (_solutionLock)
      {
        var oldState = State;

        // A state with the same current id, process id and phase counts as already applied: this
        // returns true without repeating the progress or preview side effects.
        if (oldState.CurrentId == newState.CurrentId && oldState.ProcessId == newState.ProcessId &&
            oldState.Phase == newState.Phase)
          return true;

        if (!IsAllowedPhaseTransition(
              oldState.Phase, oldState.RelevantId,
              newState.Phase, newState.RelevantId))
          return false;

        _state = newState;
      }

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
          if (PreviewCapable)
            Task.Run(() => UpdatePreview(newState.Data, Document?.Preview.CurrentRules,
              CancellationToken.None));

          SetProgressPercentage(100);
          break;
      }

      return true;
    }

    /// <summary>
    /// Rules, in order: Irrelevant throws; anything may become Expired except Expired itself; a
    /// newer target id is always accepted; an older target id is always rejected. With equal ids,
    /// an identical phase throws, and only Expired or Computing may move on.
    /// </summary>
    private static bool IsAllowedPhaseTransition(Phase phase1, SolutionId id1, Phase phase2, SolutionId id2)
    {
      if (phase1 == Phase.Irrelevant || phase2 == Phase.Irrelevant)
        throw new Diagnostics.LoggedException(nameof(ActiveObject) + "." + nameof(IsAllowedPhaseTransition)+"()", "Irrelevant phases may never be modified or assigned.");

      // a state can always become expired
      if (phase2 == Phase.Expired)
        return phase1 != Phase.Expired;

      // transaction has already been performed (when assigning)
      if (id1 < id2)
        return true;

      // transaction has already been performed (when setting)
      if (id2 < id1)
        return false;

      // states are identicial running the same solution
      if (phase1 == phase2)
        throw new LoggedException(nameof(ActiveObject) + "." + nameof(IsAllowedPhaseTransition) + "()",
          $"A valid phase transition must in some way change the state (phase:{phase1}, id:{id1}).");

      // Worked cases with id 5 on both sides: Expired to Computing and Computing to Completed are
      // allowed, while Completed to Computing returns false.
      switch (phase1)
      {
        // a new solution has been computed
        case Phase.Expired:
          return true;

        // the solution has been computed
        case Phase.Computing:
          return true;

        // otherwise, not allowed
        default:
          return false;
      }
    }

    /// <summary>
    /// The check and the state change happen under the lock, but the notifications run outside it.
    /// If the object is already expired, phaseShift stays false and nothing cascades, so
    /// propagation stops at objects that are already expired.
    /// </summary>
    public sealed override void Expire()
    {
      var phaseShift = false;

      lock (_solutionLock)
      {
        var state = State;

        if (state.Phase != Phase.Expired)
          phaseShift = SetState(state.Expire());
      }

      if (phaseShift)
      {
        var document = Document;

        // A detached object only raises OnExpired; it has no display to refresh and no recipients
        // to look up.
        if (document is null)
        {
          OnExpired();
          return;
        }

        // keep solution from being scheduled by objects being expired
        document.Solution.BeginExpirationBlock();

        try
        {
          OnExpired();
          ExpireDisplay();
          ExpireAllRecipients();
        }
        finally
        {
          document.Solution.EndExpirationBlock();
        }
      }
    }

    /// <summary>
    /// Looks up each output id in the document and expires the object it finds. Ids that do not
    /// resolve to an object are skipped.
    /// </summary>
    protected virtual void ExpireAllRecipients()
    {
      var document = Document;

      if (document is null)
        return;

      var receiver = Connectivity;

      if (receiver is null || receiver.OutputCount == 0)
        return;

      foreach (var output in receiver.Outputs)
      {
        var recipient = document.Objects.Find(output);
        recipient?.Expire();
      }
    }

    /// <summary>
    /// A cancelled token or a solution older than CurrentId yields empty data without touching the
    /// state. Everything else is decided under the lock from the current phase.
    /// </summary>
    public sealed override SolutionData Compute(Solution solution, CallStack stack)
    {
      var token = solution.Token;

      if (token.IsCancellationRequested)
        return SolutionData.Empty(solution.Id);

      if (solution.Id < State.CurrentId)
      {
        Logger.Add(Level.Error, "Compute() was called with an older solution id than the existing one.");
        return SolutionData.Empty(solution.Id);
      }

      // This has to be read before entering the lock, because inside it Monitor.IsEntered would
      // always be true.
      var reentrant = Monitor.IsEntered(_solutionLock);

      lock (_solutionLock)
      {
        var state = State;

        // A solution older than the last relevant one is stale, so the whole solution is cancelled
        // and not just this object's work.
        if (solution.Id < state.RelevantId)
        {
          Logger.Add(Level.Warning,
            $"{nameof(Compute)}({solution.Id}, stack) called while local solution is already at ({state.RelevantId}).");
          solution.Cancelled();
          return SolutionData.Empty(solution.Id);
        }

        switch (state.Phase)
        {
          case Phase.Completed:
            return state.Data;

          case Phase.Faulted:
            return SolutionData.Empty(solution.Id);

          // If the solution's token is cancelled this throws; otherwise the cancelled result
          // yields empty data.
          case Phase.Cancelled:
            token = solution.Token;
            token.ThrowIfCancellationRequested();
            return SolutionData.Empty(solution.Id);

          case Phase.Computing:
            if (state.ProcessId == solution.Id)
            {
              // The same thread cannot wait for a computation that is further up its own stack.
              if (reentrant)
                return SolutionData.Empty(solution.Id);

              // Polls every millisecond until one of three things happens: the state records this
              // solution's data, the process id changes, or the current id changes. A token
              // cancellation ends the wait by throwing.
              while (true)
              {
                token = solution.Token;
                token.ThrowIfCancellationRequested();

                var newState = State;

                if (newState.CurrentId == solution.Id)
                  return newState.Data;

                // faulted?
                if (newState.ProcessId != state.ProcessId)
                  return SolutionData.Empty(solution.Id);

                // requested to be restarted, let them call Compute() again
                if (newState.CurrentId != state.CurrentId)
                  return SolutionData.Empty(solution.Id);

                Thread.Sleep(1);
              }
            }

            // A Computing state left over from a different solution is treated as stale: only the
            // local copy is expired, and the code falls through to compute afresh.
            Logger.Add(Level.Error,
              $"{nameof(Compute)}({solution.Id}, stack) called while still computing ({state.ProcessId}). State ought to have been expired.");
            state = state.Expire();
            goto case Phase.Expired;

          default:
            Logger.Add(Level.Error,
              $"{nameof(Compute)}({solution.Id}, stack) local state has an invalid phase: {state.Phase}.");
            return SolutionData.Empty(solution.Id);

          // Expired sits last so that the Computing case above can jump to it with goto.
          case Phase.Expired:
            return ComputeAndAssign(state, solution, stack);
        }
      }
    }

    /// <summary>
    /// Runs the subclass computation and turns its outcome into a Completed, Faulted or Cancelled
    /// state. One Activity value skips ComputeInternal entirely and completes with empty data.
    /// </summary>
    private SolutionData ComputeAndAssign(ObjectSolutionState state, Solution solution, CallStack stack)
    {
      if (Activity == Activity.Decompiled)
      {
        state = state.Complete(SolutionData.Empty(solution.Id));
      }
      else
      {
        try
        {
          solution.BeginSolvingObject(this);

          // The Computing state is published before ComputeInternal runs, so any Compute call that
          // sees this object meanwhile takes the Computing branch.
          state = state.Compute(solution.Id);

          SetState(state);

          var data = ComputeInternal(solution, stack);

          // A null result is turned into an exception, so the catch block below records it as a
          // fault rather than a completion.
          if (data is null)
            throw new NullReferenceException(
              "ActiveObject.Compute(Solution, CancellationToken) must either return non-null SolutionData or throw.");

          state = state.Complete(data);
        }
        catch (EntryPointNotFoundException ex)
        {
          Logger.Add(Level.Error, "EntryPointNotFoundException: " + ex.TargetSite.Name);
          Logger.Add(ex);

          if (solution.Token.IsCancellationRequested)
            state = state.Cancel(solution.Id);
          else
            state = state.Fault(solution.Id, ex);
        }
        catch (Exception ex)
        {
          // Cancellation is decided by the solution token or by the exception's type. Every other
          // failure faults the state and keeps the exception.
          if (solution.Token.IsCancellationRequested || ex.IsCancellationException())
            state = state.Cancel(solution.Id);
          else
            state = state.Fault(solution.Id, ex);
        }
      }

      // This sits outside the try/catch, so it is reached after success, fault, cancellation and
      // the skip branch alike.
      solution.EndSolvingObject(this);

      lock (_solutionLock)
      {
        // Applying the final state here also sets progress to 100 and, for Completed or Faulted,
        // starts the background preview.
        SetState(state);
      }

      return state.Data;
    }

    protected abstract SolutionData ComputeInternal(Solution solution, CallStack stack);

    #region preview

    public Colour ColourOverride { get; set; }

    /// <summary>
    /// With no colour the cache is cleared and the input is returned unchanged. Given the same
    /// colour and semblances instances twice, the second call returns the stored result without
    /// rebuilding it.
    /// </summary>
    private Semblances SemblanceOverride(Semblances semblances)
    {
      var colour = ColourOverride;

      if (colour is null)
      {
        _overrideBase = null;
        _overrideModified = null;

        return semblances;
      }

      if (ReferenceEquals(colour, _overrideKey) && ReferenceEquals(semblances, _overrideBase))
        return _overrideModified;

      _overrideKey = colour;
      _overrideBase = semblances;
      _overrideModified = semblances.WithStandard(
        semblances.Standard.WithColour(colour.ToEto()));

      return _overrideModified;
    }

    /// <summary>
    /// Exceptions thrown by PopulatePreview are logged, and whatever the bag holds is still used.
    /// The state id is checked once before building the cache, to skip the work, and again under
    /// the lock, so that a stale preview never replaces a newer one.
    /// </summary>
    public override void UpdatePreview(SolutionData data, PreviewRules rules, CancellationToken token)
    {
      if (!PreviewCapable)
        return;

      var bag = new PreviewBag(this, data.Id, rules);

      try
      {
        PopulatePreview(data, bag, token);
      }
      catch (Exception ex)
      {
        Logger.Add(ex, nameof(ActiveObject) + "." + nameof(PopulatePreview));
      }

      PreviewCache newPreview = null;
      if (State.CurrentId == data.Id)
        newPreview = bag.ToCache();

      lock (_solutionLock)
      {
        if (State.CurrentId == data.Id)
        {
          PreviewCache = newPreview;

          var doc = Document;
          if (doc is null)
            return;

          doc.Preview.Schedule();
        }
      }
    }

    protected virtual void PopulatePreview(SolutionData result, PreviewBag bag, CancellationToken token)
    {
    }

    public PreviewCache PreviewCache { get; private set; }

    /// <summary>
    /// An object with no cache yet reports empty bounds.
    /// </summary>
    public override Rhino.Geometry.BoundingBox PreviewBounds()
    {
      var cache = PreviewCache;

      if (cache is null)
        return Rhino.Geometry.BoundingBox.Empty;

      return cache.Clipping;
    }

    /// <summary>
    /// The override colour applies only while the object is not selected, so selected objects keep
    /// the semblances passed in. The extents grow by the cached clipping box.
    /// </summary>
    public override void PreviewWires(DisplayPipeline pipeline, Semblances semblances, ref Rhino.Geometry.BoundingBox extents)
    {
      if (!Selected)
        semblances = SemblanceOverride(semblances);

      var cache = PreviewCache;

      if (cache is null)
        return;

      cache.DrawWires(pipeline, semblances);
      extents.Union(cache.Clipping);
    }

    public override void PreviewFaces(DisplayPipeline pipeline, Semblances semblances, ref Rhino.Geometry.BoundingBox extents)
    {
      if (!Selected)
        semblances = SemblanceOverride(semblances);

      var cache = PreviewCache;

      if (cache is null)
        return;

      cache.DrawFaces(pipeline, semblances);
      extents.Union(cache.Clipping);
    }

    #endregion preview

    /// <summary>
    /// The colour is written only when one is set. The reader constructor reads it back under the
    /// same tag.
    /// </summary>
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      const string coloursTag = nameof(ColourOverride);
      var colour = ColourOverride;
      if (colour != null)
        writer.Storable(coloursTag, colour);
    }

    protected ActiveObject(IReader reader) : base(reader)
    {
      const string coloursTag = nameof(ColourOverride);
      ColourOverride = reader.Storable<Colour>(coloursTag);
    }
  }
}
