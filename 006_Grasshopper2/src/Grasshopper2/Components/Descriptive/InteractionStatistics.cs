/*
 * InteractionStatistics holds the state of one interaction run, the cancellation source for that
 * run, and a set of activity counters. Every state or counter change that actually alters a value
 * raises Changed. BeginRun cancels any previous run, creates a fresh token source and RunId,
 * resets all counters and hands the token back. CancelCurrentRun aborts the current run. EndRun
 * releases the token source only if the id it is given still matches the current RunId, so a run
 * that finishes late cannot dispose the source of a newer run.
 */
using System;
using System.Threading;
using Grasshopper2.Doc;

namespace Grasshopper2.Components.Descriptive
{
  /// <summary>
  /// Tracks one interaction's lifecycle, cancellation, and activity counters.
  /// </summary>
  public sealed class InteractionStatistics
  {
    /// <summary>
    /// Read by IsBusy and written either through State or directly by BeginRun.
    /// </summary>
    InteractionState _state;
    /// <summary>
    /// Null whenever no run is active; BeginRun, CancelCurrentRun and EndRun all key off this.
    /// </summary>
    System.Threading.CancellationTokenSource _cts;
    /// <summary>
    /// The counters are plain fields so BeginRun can zero them without raising one Changed event
    /// per counter.
    /// </summary>
    int _modelCalls;
    int _symbolLookups;
    int _exampleLookups;
    int _clarifications;
    int _compilationAttempts;
    int _compileFailures;
    int _shapeFailures;
    int _constructorFailures;
    int _plainTextRetries;
    int _unknownToolRetries;

    /// <summary>
    /// Raised synchronously on the calling thread, with this instance as sender and empty args.
    /// </summary>
    public event EventHandler Changed;

    void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

    public InteractionState State
    {
      get => _state;
      set
      {
        // Assigning the current value again raises no event.
        if (_state == value) return;
        _state = value;
        OnChanged();
      }
    }

    /// <summary>
    /// Whether a run is currently in progress.
    /// </summary>
    public bool IsBusy =>
      _state == InteractionState.CallingModel ||
      _state == InteractionState.LookingUpDocs ||
      _state == InteractionState.LookingUpExample ||
      _state == InteractionState.AwaitingClarification ||
      _state == InteractionState.Compiling;

    /// <summary>
    /// Begins a new run, cancelling any still-running one. Returns the
    /// cancellation token to pass through the loop and into the provider, and
    /// the id the run's generation belongs to.
    /// </summary>
    public CancellationToken BeginRun(out SolutionId id)
    {
      // Any still-running run is aborted first, which also sets State to AbortedByUser before it
      // is overwritten below.
      CancelCurrentRun();
      _cts = new CancellationTokenSource();
      // The new id is stored before it is returned, so EndRun and CancelCurrentRun see this run as
      // current.
      RunId = SolutionId.Next;
      id = RunId;

      _modelCalls = 0;
      _symbolLookups = 0;
      _exampleLookups = 0;
      _clarifications = 0;
      _compilationAttempts = 0;
      _compileFailures = 0;
      _shapeFailures = 0;
      _constructorFailures = 0;
      _plainTextRetries = 0;
      _unknownToolRetries = 0;

      // Set through the field, not the property, so the reset is announced by the single OnChanged
      // call below, together with the zeroed counters.
      _state = InteractionState.Idle;
      OnChanged();

      return _cts.Token;
    }

    /// <summary>
    /// Cancels whatever is currently running.
    /// </summary>
    public void CancelCurrentRun()
    {
      // With no active run there is nothing to cancel, and State is left unchanged.
      if (_cts is null)
      {
        return;
      }

      try
      {
        _cts.Cancel();
      }
      catch
      {
        // Disposed race; safe to stomp.
      }

      // The run's id is cancelled as well as its token, using the RunId recorded by BeginRun.
      SolutionId.Cancel(RunId);
      _cts?.Dispose();
      // Clearing the field makes a later EndRun for this run a no-op.
      _cts = null;

      State = InteractionState.AbortedByUser;
      // The State setter stays silent if the state was already AbortedByUser, so this call makes
      // sure listeners hear about every cancellation.
      OnChanged();
    }

    /// <summary>
    /// Releases the CancellationTokenSource once the run has finished.
    /// </summary>
    public void EndRun(SolutionId id)
    {
      if (_cts is null)
      {
        return;
      }

      // A newer run has already started.
      if (RunId != id)
      {
        // State is not changed here; callers set the final state through State.
        return;
      }

      _cts.Dispose();
      _cts = null;
    }

    /// <summary>
    /// Every counter follows the same pattern: it raises Changed only when the value differs.
    /// </summary>
    public int ModelCalls
    {
      get => _modelCalls;
      set
      {
        if (_modelCalls == value) { return; }

        _modelCalls = value;
        OnChanged();
      }
    }

    public int SymbolLookups
    {
      get => _symbolLookups;
      set
      {
        if (_symbolLookups == value) { return; }

        _symbolLookups = value;
        OnChanged();
      }
    }

    public int ExampleLookups
    {
      get => _exampleLookups;
      set
      {
        if (_exampleLookups == value) { return; }

        _exampleLookups = value;
        OnChanged();
      }
    }

    public int Clarifications
    {
      get => _clarifications;
      set
      {
        if (_clarifications == value) { return; }

        _clarifications = value;
        OnChanged();
      }
    }

    public int CompilationAttempts
    {
      get => _compilationAttempts;
      set
      {
        if (_compilationAttempts == value) { return; }

        _compilationAttempts = value;
        OnChanged();
      }
    }

    public int CompileFailures
    {
      get => _compileFailures;
      set
      {
        if (_compileFailures == value) { return; }

        _compileFailures = value;
        OnChanged();
      }
    }

    public int ShapeFailures
    {
      get => _shapeFailures;
      set
      {
        if (_shapeFailures == value) { return; }

        _shapeFailures = value;
        OnChanged();
      }
    }

    public int ConstructorFailures
    {
      get => _constructorFailures;
      set
      {
        if (_constructorFailures == value) { return; }

        _constructorFailures = value;
        OnChanged();
      }
    }

    public int PlainTextRetries
    {
      get => _plainTextRetries;
      set
      {
        if (_plainTextRetries == value) { return; }

        _plainTextRetries = value;
        OnChanged();
      }
    }

    public int UnknownToolRetries
    {
      get => _unknownToolRetries;
      set
      {
        if (_unknownToolRetries == value) { return; }

        _unknownToolRetries = value;
        OnChanged();
      }
    }

    /// <summary>
    /// SolutionId.None until the first BeginRun, after which it identifies the latest run.
    /// </summary>
    public SolutionId RunId { get; private set; } = SolutionId.None;
  }
}
