/*
 * Defines event data for object name and phase changes, an immutable per-object solution state,
 * and a layout helper that lines up wired parameters. ObjectSolutionState never changes in place:
 * each transition method checks the current phase and builds a new instance through one private
 * constructor, which enforces which phases need a process id, data or a fault exception. The OCD
 * helpers find the first wire from object a into object b. They then move the owning objects'
 * pivots so that a's outlet sits 20 units left of b's inlet at the same height.
 */
using Eto.Drawing;

using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Provides information about a document object name change event.
  /// </summary>
  public class ObjectNameEventArgs : BeforeAfterEventArgs<IDocumentObject, string>
  {
    /// <inheritdoc />
    public ObjectNameEventArgs(IDocumentObject documentObject, string oldName, string newName)
      : base(documentObject, oldName, newName)
    { }
  }

  /// <summary>
  /// Carries the object whose phase changed plus its old and new phase; only the object is checked,
  /// and a null object throws ArgumentNullException.
  /// </summary>
  public class ObjectPhaseEventArgs : System.EventArgs
  {
    public ObjectPhaseEventArgs(IDocumentObject @object, Phase oldPhase, Phase newPhase)
    {
      Object = @object ?? throw new System.ArgumentNullException(nameof(@object));
      OldPhase = oldPhase;
      _newPhase = newPhase;
    }

    public IDocumentObject Object { get; }
    public Phase OldPhase { get; }
    public Phase NewPhase => _newPhase;

    private readonly Phase _newPhase;
  }


  public sealed class ObjectSolutionState
  {
    /// <summary>
    /// Invariants for every state: a valid process id exactly for Computing, Cancelled and Faulted;
    /// data for Completed; a fault exception only for Faulted. Violating any of these throws
    /// ArgumentException.
    /// </summary>
    private ObjectSolutionState(Phase phase, SolutionData data, SolutionId processId, System.Exception faultException = null)
    {
      switch (phase)
      {
        case Phase.Computing:
        case Phase.Cancelled:
        case Phase.Faulted:
          if (processId.IsValid == false)
          {
            throw new System.ArgumentException($"If the phase is '{phase}' the {nameof(processId)} must be set.");
          }
          break;
        default:
          if (processId.IsValid == true)
          {
            throw new System.ArgumentException($"If the phase is '{phase}' the {nameof(processId)} must be unset.");
          }
          break;
      }

      if (phase == Phase.Completed && data == null)
      {
        throw new System.ArgumentException($"If the phase is '{Phase.Completed}' the {nameof(data)} must be set.");
      }

      Phase = phase;
      // Null data is swapped for an empty SolutionData tied to processId, so Data is never null
      // and CurrentId always equals Data.Id.
      Data = data ?? SolutionData.Empty(processId);
      CurrentId = Data.Id;
      ProcessId = processId;
      if (phase == Phase.Faulted)
      {
        FaultException = faultException ?? new MessageException("Process Fault", "Fault caused by unknown error.");
      }
      else if (faultException != null)
      {
        throw new System.ArgumentException($"If the phase is '{phase}' the {nameof(faultException)} must be unset.");
      }
    }

    public static ObjectSolutionState Irrelevant => _irrelevant;
    /// <summary>
    /// Irrelevant is one shared instance, whereas Initial builds a fresh Expired state on every
    /// access.
    /// </summary>
    private static readonly ObjectSolutionState _irrelevant = new ObjectSolutionState(Phase.Irrelevant, null, SolutionId.None);

    public static ObjectSolutionState Initial => new ObjectSolutionState(Phase.Expired, null, SolutionId.None);

    /// <summary>
    /// Gets the object phase.
    /// </summary>
    public Phase Phase { get; }

    /// <summary>
    /// Gets the id corresponding at the time assumed phase.
    /// </summary>
    public SolutionId CurrentId { get; }

    /// <summary>
    /// Gets the unique identification number associated with the assumed phase.
    /// </summary>
    public SolutionId ProcessId { get; }

    /// <summary>
    /// While a process id is set (Computing, Cancelled, Faulted) that id is relevant; otherwise the
    /// id of the held data is.
    /// </summary>
    public SolutionId RelevantId => ProcessId.IsValid ? ProcessId : CurrentId;

    /// <summary>
    /// Gets the data produced by the object. Only available when the phase is <see cref="Phase.Completed"/>.
    /// </summary>
    public SolutionData Data { get; }

    /// <summary>
    /// Gets the fault exception associated with the assumed phase.
    /// Only available when the phase is <see cref="Phase.Faulted"/>.
    /// </summary>
    public System.Exception FaultException { get; }

    #region Phase transitions
    /// <summary>
    /// Produces text like "State(current, Computing) Computing(process)"; the suffix is added only
    /// when a process id is set.
    /// </summary>
    public override string ToString()
    {
      string processStr = string.Empty;
      if (ProcessId.IsValid)
      {
        switch (Phase)
        {
          case Phase.Computing:
            processStr = $" Computing({ProcessId})";
            break;
          case Phase.Expired:
            processStr = $" Awaiting({ProcessId})";
            break;
          case Phase.Cancelled:
            processStr = $" Cancelled({ProcessId})";
            break;
          case Phase.Faulted:
            processStr = $" Faulted({ProcessId})";
            break;
        }
      }

      return $"State({CurrentId}, {Phase}){processStr}";
    }

    /// <summary>
    /// Leaving any non-Irrelevant phase for Expired drops the process id but keeps the previous
    /// Data.
    /// </summary>
    public ObjectSolutionState Expire()
    {
      switch (Phase)
      {
        case Phase.Irrelevant:
          throw new System.InvalidOperationException($"{nameof(ObjectSolutionState)}.{nameof(Expire)}() may not be called if the current phase is '{Phase}'.");
        case Phase.Expired:
          return this; // Expire() can be called many times.
        default:
          return new ObjectSolutionState(Phase.Expired, Data, SolutionId.None);
      }
    }

    /// <summary>
    /// Every phase except Irrelevant yields a new Computing state that keeps the old Data; an
    /// invalid upcomingId makes the constructor throw.
    /// </summary>
    public ObjectSolutionState Compute(SolutionId upcomingId)
    {
      switch (Phase)
      {
        case Phase.Irrelevant:
          throw new System.InvalidOperationException($"{nameof(ObjectSolutionState)}.{nameof(Compute)}() may not be called if the current phase is '{Phase}'.");
        case Phase.Expired:
          return new ObjectSolutionState(Phase.Computing, Data, upcomingId);
        case Phase.Computing:
        case Phase.Completed:
        case Phase.Cancelled:
        case Phase.Faulted:
          return new ObjectSolutionState(Phase.Computing, Data, upcomingId);
        default:
          throw new System.ArgumentOutOfRangeException("Unrecognised phase: " + Phase);
      }
    }

    /// <summary>
    /// Replaces the data with newResult; a null newResult throws in the constructor because
    /// Completed requires data.
    /// </summary>
    public ObjectSolutionState Complete(SolutionData newResult)
    {
      switch (Phase)
      {
        case Phase.Irrelevant:
          throw new System.InvalidOperationException($"{nameof(ObjectSolutionState)}.{nameof(Complete)}() may not be called if the current phase is '{Phase}'.");
        default:
          return new ObjectSolutionState(Phase.Completed, newResult, SolutionId.None);
      }
    }

    /// <summary>
    /// Keeps the old Data and records cancelledId, which must be valid.
    /// </summary>
    public ObjectSolutionState Cancel(SolutionId cancelledId)
    {
      switch (Phase)
      {
        case Phase.Irrelevant:
          throw new System.InvalidOperationException($"{nameof(ObjectSolutionState)}.{nameof(Cancel)}() may not be called if the current phase is '{Phase}'.");
        default:
          return new ObjectSolutionState(Phase.Cancelled, Data, cancelledId);
      }
    }

    /// <summary>
    /// Keeps the old Data; a null exception becomes a generic MessageException in the constructor.
    /// </summary>
    public ObjectSolutionState Fault(SolutionId faultedId, System.Exception exception)
    {
      switch (Phase)
      {
        case Phase.Irrelevant:
          throw new System.InvalidOperationException($"{nameof(ObjectSolutionState)}.{nameof(Fault)}() may not be called if the current phase is '{Phase}'.");
        default:
          return new ObjectSolutionState(Phase.Faulted, Data, faultedId, exception);
      }
    }
    #endregion
  }

  public static class OCD
  {
    public enum Fixed : int
    {
      None = 0,
      Left = 1,
      Right = 2
    }

    /// <summary>
    /// Scans b's inputs against a's outputs and aligns only the first connected pair found, then
    /// returns.
    /// </summary>
    public static void AlignObjects(Component a, Component b, Fixed fix = Fixed.None)
    {
      foreach (var input in b.Parameters.Inputs)
      {
        foreach (var output in a.Parameters.Outputs)
        {
          // An input's Inputs list holds the instance ids of its sources, so an index of 0 or more
          // means the output is wired into it.
          if (input.Inputs.IndexOf(output.InstanceId) >= 0)
          {
            MoveParameters(output, input, fix);
            return;
          }
        }
      }
    }

    public static void AlignObjects(IParameter a, Component b, Fixed fix = Fixed.None)
    {
      foreach (var input in b.Parameters.Inputs)
      {
        if (input.Inputs.IndexOf(a.InstanceId) >= 0)
        {
          MoveParameters(a, input, fix);
          return;
        }
      }
    }

    public static void AlignObjects(Component a, IParameter b, Fixed fix = Fixed.None)
    {
      foreach (var output in a.Parameters.Outputs)
      {
        if (b.Inputs.IndexOf(output.InstanceId) >= 0)
        {
          MoveParameters(output, b, fix);
          return;
        }
      }
    }

    /// <summary>
    /// Does nothing when a is not a source of b.
    /// </summary>
    public static void AlignObjects(IParameter a, IParameter b, Fixed fix = Fixed.None)
    {
      if (b.Inputs.IndexOf(a.InstanceId) >= 0)
        MoveParameters(a, b, fix);
    }

    private static void MoveParameters(IParameter a, IParameter b, Fixed fix)
    {
      var docA = a.FoundingObject;
      var docB = b.FoundingObject;
      var attA = docA.Attributes;
      var attB = docB.Attributes;
      // Layout runs first so Inlet and Outlet are read from current bounds rather than stale ones.
      attA.Layout(UI.Skinning.Shape.Default); // Ensure the attributes are up to date!
      attB.Layout(UI.Skinning.Shape.Default);

      // Nothing moves unless a exposes an outlet and b exposes an inlet through
      // IParameterAttributes.
      if (a.Attributes is IParameterAttributes parA && parA.HasOutlet)
      {
        if (b.Attributes is IParameterAttributes parB && parB.HasInlet)
        {
          var outlet = parA.Outlet;
          var inlet = parB.Inlet;

          // Example: outlet (100,50) and inlet (150,60) give deltaX = 20 - 50 = -30 and deltaY =
          // 10. With Left fixed, b moves by (-30,-10), putting the inlet at (120,50): 20 units
          // right of the outlet, at the same height.
          var deltaX = 20 - (inlet.X - outlet.X);
          var deltaY = inlet.Y - outlet.Y;

          switch (fix)
          {
            case Fixed.Left:
              attB.Pivot = attB.Pivot.Move(deltaX, -deltaY);
              break;
            case Fixed.Right:
              attA.Pivot = attA.Pivot.Move(-deltaX, deltaY);
              break;
            default: // Both Fixed.None and @default
              // Each side moves half the distance. In the same example b moves (-15,-5) and a
              // moves (15,5), giving outlet (115,55) and inlet (135,55).
              attB.Pivot = attB.Pivot.Move(deltaX / 2, -deltaY / 2);
              attA.Pivot = attA.Pivot.Move(-deltaX / 2, deltaY / 2);
              break;
          }
        }
      }
    }
  }
}
