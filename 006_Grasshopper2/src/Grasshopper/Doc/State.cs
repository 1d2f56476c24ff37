using System;
using System.Threading.Tasks;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Immutable representation of the <see cref="Solution"/> state.
  /// </summary>
  public sealed class State
  {
    /// <summary>
    /// Constructs a new state with invalid Ids.
    /// </summary>
    public static State Irrelevant { get; } = new State(Phase.Irrelevant, SolutionId.None, null, SolutionId.None, null);

    /// <summary>
    /// Constructs the initial state of a solution.
    /// </summary>
    public static State Initial { get; } = new State(Phase.Expired, SolutionId.None, null, SolutionId.None, null);

    private State(Phase phase, SolutionId id, StateData data, SolutionId processId, Task<StateData> awaitingTask, Exception faultException = null)
    {
      // Computing, Cancelled and Faulted must carry a valid process id, and every other phase must
      // not.
      if (phase == Phase.Computing || phase == Phase.Cancelled || phase == Phase.Faulted)
      {
        if (!processId.IsValid)
          throw new ArgumentException($"If the phase is '{phase}' the {nameof(processId)} must be set.");
      }
      else if (processId.IsValid)
        throw new ArgumentException($"If the phase is '{phase}' the {nameof(processId)} must be unset.");
      // Only Computing may hold an awaiting task, and Completed must hold data.
      switch (phase)
      {
        case Phase.Computing:
          if (awaitingTask == null)
            throw new ArgumentException($"If the phase is '{phase}' the {nameof(awaitingTask)} must be set.");
          break;
        case Phase.Completed:
          if (data == null)
            throw new ArgumentException($"If the phase is '{phase}' the {nameof(data)} must be set.");
          break;
        default:
          if (awaitingTask != null)
            throw new ArgumentException($"If the phase is '{phase}' the {nameof(awaitingTask)} must be unset.");
          break;
      }

      Phase = phase;
      CurrentId = id;
      ProcessId = processId;
      // A null data value is stored as a new empty StateData, so Data is never null.
      Data = data ?? StateData.Empty;
      AwaitingTask = awaitingTask;
      // A faulted state always has an exception, made up if none was given; any other phase given
      // one throws.
      if (phase == Phase.Faulted)
        FaultException = faultException ?? new Exception("Fault caused by unknown error.");
      else if (faultException != null)
        throw new ArgumentException($"If the phase is '{phase}' the {nameof(faultException)} must be unset.");
    }
    
    /// <summary>
    /// Gets the current phase.
    /// </summary>
    public Phase Phase { get; }
    /// <summary>
    /// Gets the Id associated with the current internal state.
    /// </summary>
    public SolutionId CurrentId { get; }
    /// <summary>
    /// Gets the Id scheduled for computation.
    /// </summary>
    public SolutionId ProcessId { get; }
    /// <summary>
    /// Gets the state result data.
    /// </summary>
    public StateData Data { get; }
    /// <summary>
    /// Gets the current fault exception.
    /// This value is non-null only if the phase is <see cref="Phase.Faulted"/>.
    /// </summary>
    public Exception FaultException { get; }

    /// <summary>
    /// Gets the relevant Id.
    /// The relevant Id is the <see cref="ProcessId"/> if present,
    /// otherwise it is the <see cref="CurrentId"/>.
    /// </summary>
    public SolutionId RelevantId => ProcessId.IsValid ? ProcessId : CurrentId;
    /// <summary>
    /// Gets the task that is currently awaited. Can be null.
    /// </summary>
    public Task<StateData> AwaitingTask { get; }

    public override string ToString()
    {
      string extra = string.Empty;
      if (ProcessId.IsValid)
      {
        if (AwaitingTask == null)
          extra = $" Process({ProcessId})";
        else
          extra = $" Awaiting({ProcessId}, {AwaitingTask.Status})";
      }
      return $"State({CurrentId}, {Phase}){extra}";
    }

    /// <summary>
    /// Expires this state producing a new state.
    /// </summary>
    public State Expire()
    {
      // Expire on an already expired state returns the same instance, and the process id and task
      // are dropped.
      if (Phase == Phase.Initial)
      {
        throw new InvalidOperationException(
          $"{nameof(State)}.{nameof(Expire)}() may not be called if the current phase is '{Phase}'.");
      }

      if (Phase == Phase.Expired) return this;
      return new State(Phase.Expired, CurrentId, Data, SolutionId.None, null);
    }

    /// <summary>
    /// Computes this state producing a new state.
    /// </summary>
    public State Compute(SolutionId awaitingId, Task<StateData> awaitingTask)
    {
      switch (Phase)
      {
        case Phase.Expired:
          {
            // A task that has already finished cannot be awaited, so null is returned and no state
            // is made, not even Computing.
            var status = awaitingTask.Status;
            switch (status)
            {
              case TaskStatus.Canceled:
              case TaskStatus.Faulted:
              case TaskStatus.RanToCompletion:
                // All these statuses are terminal statuses.
                return null;
            }

            // Computing keeps the old id and data until Complete gives them new values.
            return new State(Phase.Computing, CurrentId, Data, awaitingId, awaitingTask);
          }
        case Phase.Irrelevant:
        case Phase.Computing:
        case Phase.Completed:
        case Phase.Cancelled:
        case Phase.Faulted:
          {
            throw new InvalidOperationException(
              $"{nameof(State)}.{nameof(Compute)}() may not be called if the current phase is '{Phase}'.");
          }
        default:
          throw new ArgumentOutOfRangeException($"Unrecognised phase: {Phase}");
      }
    }

    public State Complete(SolutionId completedId, StateData newResult)
    {
      // Complete replaces both the current id and the data, and clears the process id.
      return new State(Phase.Completed, completedId, newResult, SolutionId.None, null);
    }

    public State Cancel(SolutionId cancelledId)
    {
      // Cancel and Fault keep the last good id and data, and record the failed id as the process
      // id.
      return new State(Phase.Cancelled, CurrentId, Data, cancelledId, null);
    }

    public State Fault(SolutionId faultedId, Exception exception)
    {
      return new State(Phase.Faulted, CurrentId, Data, faultedId, null, exception);
    }
  }
}
