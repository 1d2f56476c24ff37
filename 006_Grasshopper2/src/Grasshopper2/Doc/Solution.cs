/*
 * Represents one run of a document's computation. The constructor fixes the pins whose phase is
 * not Completed and the computable objects, then sorts the objects into a solve order. Phase moves
 * from Required to Running to Ending and then into one terminal phase: Completed, Cancelled or
 * Faulted. Each change is made under _solutionLock and reported through StateChanged after the
 * lock is released. Solvers tick progress per object, and in validating modes HashParameter
 * compares a parameter's output across calls to flag conflicts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;

namespace Grasshopper2.Doc
{
  public sealed class Solution
  {
    /// <summary>
    /// Guards every Phase transition. StateChanged is raised only after the lock is released.
    /// </summary>
    private readonly object _solutionLock = new object();

    public Solution(Document document, SolutionId id, SolutionMode mode = SolutionMode.Regular)
      : this(document, id, null, mode)
    {
    }

    /// <summary>
    /// Throws for an invalid id or a null document. When no source is supplied, a new one is
    /// created, so Token can always be cancelled through Cancel or Fault.
    /// </summary>
    public Solution(Document document, SolutionId id, CancellationTokenSource source, SolutionMode mode = SolutionMode.Regular)
    {
      Time = DateTime.UtcNow;

      if (!id.IsValid)
        throw new ArgumentException("Only valid ids are allowed.");

      if (document is null)
        throw new ArgumentNullException(nameof(document));

      Id = id;
      Document = document;
      Phase = SolutionPhase.Required;

      Source = source ?? new CancellationTokenSource();
      Token = Source.Token;

      Mode = mode;

      // Only validating modes allocate the hash tables. In other modes they stay null, and
      // HashParameter, IsParameterHashValid and InvalidParameters treat that as validation being
      // off.
      if (mode == SolutionMode.Validating || mode == SolutionMode.ValidatingSafe)
      {
        _validationHashes = new Dictionary<Guid, Guid>();
        _validationConflicts = new HashSet<Guid>();
      }

      // CT firing → Phase = SolutionPhase.Cancelled (if not already
      // terminal).
      if (Token.CanBeCanceled)
      {
        // Cancel and Fault set a terminal Phase before calling Source.Cancel. As a result, this
        // callback sees that phase and returns without raising a second event. Phase changes here
        // only when the token fires before any terminal phase, for example when the caller cancels
        // the supplied source.
        Token.Register(() =>
        {
          SolutionPhase before;
          lock (_solutionLock)
          {
            before = Phase;
            if (before == SolutionPhase.Faulted
              || before == SolutionPhase.Completed
              || before == SolutionPhase.Cancelled)
              return;
            Phase = SolutionPhase.Cancelled;
          }
          OnStateChanged(before, SolutionPhase.Cancelled);
        });
      }
      var pins = new List<IParameter>();
      foreach (var p in Document.Objects.Pins)
      {
        if (p is IParameter iParam && iParam.Phase != Grasshopper2.Doc.Phase.Completed)
          pins.Add(iParam);
      }

      _pins = pins.ToArray();
      _computable = document.Objects.ComputableObjects;

      // Two ticks per object. Math.Max keeps the divisor at least 1: 0 objects give 1, and 5
      // objects give 10.
      _progressTarget = Math.Max(1, _computable.Length * 2);

      SortComputableObjects();
    }

    private void SortComputableObjects()
    {
      // Objects with solution priority go first (visible ones before the
      // others), the rest are ordered by their previous solve duration.
      // Objects without a known duration count as one second.
      var visibleFrame = new RectangleF(-100_000f, 0.00001f, 0f, 0f);
      // The frame is read only when the editor canvas shows this document. The read goes through
      // Application.Instance.Invoke so it runs on the UI thread. Otherwise visibleFrame keeps its
      // initial zero-size rectangle.
      var canvas = Editor.Instance?.Canvas;
      if (canvas is not null && ReferenceEquals(canvas.Document, Document))
      {
        Application.Instance.Invoke(() =>
        {
          visibleFrame = canvas.VisibleFrame;
        });
      }

      var durations = new TimeSpan[_computable.Length];
      for (int i = 0; i < _computable.Length; i++)
      {
        var obj = _computable[i].Item1;

        if (obj is ISolutionPriority)
        {
          if (visibleFrame.Intersects(obj.Attributes.Bounds))
          {
            // Negative keys sort ahead of any real duration. Visible priority objects at -2 s come
            // first, then other priority objects at -1 s.
            durations[i] = TimeSpan.FromSeconds(-2.0);
          }
          else
          {
            durations[i] = TimeSpan.FromSeconds(-1.0);
          }
          continue;
        }

        var state = obj.State;
        if (state is null || state.Data is null)
        {
          durations[i] = TimeSpan.FromSeconds(1.0);
        }
        else
        {
          durations[i] = state.Data.Duration;
          // Negative stored durations are replaced by one second so they do not sort among the
          // priority objects. An example is the TimeSpan.MinValue set by SolutionData.Empty and
          // FromException.
          if (durations[i].Ticks < 0)
            durations[i] = TimeSpan.FromSeconds(1.0);
        }
      }

      // Sorts _computable in place, ascending by the parallel durations array. For example, keys
      // [3 s, -1 s, 1 s] put the second object first and the first object last.
      Array.Sort(durations, _computable);
    }

    public event EventHandler<BeforeAfterEventArgs<Solution, SolutionPhase>> StateChanged;

    private void OnStateChanged(SolutionPhase before, SolutionPhase after)
    {
      StateChanged?.Invoke(this, new BeforeAfterEventArgs<Solution, SolutionPhase>(this, before, after));
    }

    internal CancellationTokenSource Source { get; }

    public CancellationToken Token { get; }

    public SolutionMode Mode { get; }

    /// <summary>
    /// Only a Required solution moves to Running. A repeated call, or a call after cancellation,
    /// changes nothing and raises no event.
    /// </summary>
    internal void Run()
    {
      lock (_solutionLock)
      {
        if (Phase != SolutionPhase.Required)
          return;
        Phase = SolutionPhase.Running;
      }
      OnStateChanged(SolutionPhase.Required, SolutionPhase.Running);
    }

    /// <summary>
    /// Moves only Running to Ending. Ending is not terminal, so Complete, Cancel or Fault can still
    /// follow.
    /// </summary>
    internal void End()
    {
      lock (_solutionLock)
      {
        if (Phase != SolutionPhase.Running)
          return;
        Phase = SolutionPhase.Ending;
      }
      var handler = StateChanged;
      handler?.Invoke(this, new BeforeAfterEventArgs<Solution, SolutionPhase>(this, SolutionPhase.Running, SolutionPhase.Ending));
    }

    /// <summary>
    /// Complete, Fault and Cancel each do nothing once a terminal phase is reached. The first of
    /// them wins, and StateChanged fires once for it.
    /// </summary>
    internal void Complete()
    {
      SolutionPhase before;
      lock (_solutionLock)
      {
        before = Phase;
        if (before == SolutionPhase.Faulted || before == SolutionPhase.Completed || before == SolutionPhase.Cancelled)
          return;
        Phase = SolutionPhase.Completed;
      }
      OnStateChanged(before, SolutionPhase.Completed);
    }

    internal void Fault()
    {
      SolutionPhase before;
      lock (_solutionLock)
      {
        before = Phase;
        if (before == SolutionPhase.Faulted || before == SolutionPhase.Completed || before == SolutionPhase.Cancelled)
          return;
        Phase = SolutionPhase.Faulted;
      }
      OnStateChanged(before, SolutionPhase.Faulted);
      // Cancelling after the Faulted assignment means the token callback finds a terminal phase
      // and leaves Phase as Faulted.
      Source.Cancel();
      SolutionId.Cancel(Id);
    }

    [Obsolete("Use Cancel() instead.")]
    public void Cancelled()
    {
      Cancel();
    }

    public void Cancel()
    {
      SolutionPhase before;
      lock (_solutionLock)
      {
        before = Phase;
        if (before == SolutionPhase.Faulted || before == SolutionPhase.Completed || before == SolutionPhase.Cancelled)
          return;
        Phase = SolutionPhase.Cancelled;
      }
      OnStateChanged(before, SolutionPhase.Cancelled);
      Source.Cancel();
      SolutionId.Cancel(Id);
    }

    public override string ToString()
    {
      switch (Phase)
      {
        case SolutionPhase.Required:
          return $"Solution {Id}: required";
        case SolutionPhase.Running:
          return $"Solution {Id}: running";
        case SolutionPhase.Ending:
          return $"Solution {Id}: ending";
        case SolutionPhase.Completed:
          return $"Solution {Id}: completed";
        case SolutionPhase.Cancelled:
          return $"Solution {Id}: cancelled";
        case SolutionPhase.Faulted:
          return $"Solution {Id}: faulted";
      }
      return $"Solution {Id}: {Phase}";
    }

    public SolutionId Id { get; }

    public DateTime Time { get; }

    public TimeSpan Age => DateTime.UtcNow - Time;

    public Document Document { get; }

    public SolutionPhase Phase { get; private set; }

    public int ComputableCount => _computable.Length;
    internal readonly (IDocumentObject, bool)[] _computable;
    internal readonly IParameter[] _pins;

    // Progress counter - two ticks per object (once before, once after
    // solving), so target is 2 × computable count.
    private int _progressCounter;
    private readonly int _progressTarget;

    /// <summary>
    /// Interlocked keeps the count correct when objects are solved on several threads. The object
    /// argument is ignored.
    /// </summary>
    internal void BeginSolvingObject(IDocumentObject _) => Interlocked.Increment(ref _progressCounter);
    internal void EndSolvingObject(IDocumentObject _)   => Interlocked.Increment(ref _progressCounter);

    // Monotonic 0..100 for renderers. Phase-weighted so the overall bar
    // ramps: 0 while queued (Phase=Required), linear over objects while
    // running, 100 when the solution's terminal state has been reached.
    public int OverallProgress
    {
      get
      {
        switch (Phase)
        {
          case SolutionPhase.Required:
            return 0;
          // Example: 10 objects give a target of 20. After 7 ticks this yields 35, and before any
          // tick the 0 is raised to 1.
          case SolutionPhase.Running:
            // Clip to 1..99 so a running solution never shows 0% or 100%.
            return ((int)(100d * _progressCounter / _progressTarget)).Clip(1, 99);
          case SolutionPhase.Ending:
          case SolutionPhase.Completed:
          case SolutionPhase.Cancelled:
          case SolutionPhase.Faulted:
            return 100;
        }
        return 50; // shouldn't happen; defensive
      }
    }


    // ----- Validate-mode hash tracking ------------------------------
    private readonly Dictionary<Guid, Guid> _validationHashes;
    private readonly HashSet<Guid> _validationConflicts;

    /// <summary>
    /// Returns at once outside validating modes. The first call for a parameter stores its hash. A
    /// later call with a different hash marks the parameter as conflicting, and the mark is never
    /// removed.
    /// </summary>
    public void HashParameter(IParameter parameter)
    {
      if (_validationHashes is null)
        return;

      var hash = HashTree(parameter.State.Data.Tree());
      if (_validationHashes.TryGetValue(parameter.InstanceId, out var existing))
      {
        if (hash != existing)
          _validationConflicts.Add(parameter.InstanceId);
      }
      else
      {
        _validationHashes.Add(parameter.InstanceId, hash);
      }
    }

    /// <summary>
    /// A null or item-less tree hashes to Guid.Empty. Otherwise each non-null item's 4-byte
    /// HashItem value is fed to SHA-256 in enumeration order, so reordered items give a different
    /// result. The first 16 digest bytes become the Guid.
    /// </summary>
    private static Guid HashTree(Data.ITree tree)
    {
      if (tree is null || tree.ItemCount == 0)
        return Guid.Empty;

      using var hasher = System.Security.Cryptography.SHA256.Create();
      foreach (var item in tree.NonNullItems)
      {
        var b = BitConverter.GetBytes(HashItem(item));
        hasher.TransformBlock(b, 0, 4, null, 0);
      }
      hasher.TransformFinalBlock(Array.Empty<byte>(), 0, 0);

      var guidBytes = new byte[16];
      Array.Copy(hasher.Hash, guidBytes, 16);
      return new Guid(guidBytes);
    }

    /// <summary>
    /// Tries each route in order and returns the first that applies: IStorable, then Rhino geometry
    /// CRC, then a type assistant that supports read and write.
    /// </summary>
    private static int HashItem(object item)
    {
      // Tier 1: storable types.
      if (item is GrasshopperIO.IStorable storable)
      {
        var node = GrasshopperIO.DataBase.Node.Create();
        storable.Store(node);
        return node.GetHashCode();
      }

      // Tier 2: geometry - DataCRC.
      if (item is Rhino.Geometry.GeometryBase geo)
        return geo.DataCRC(0).GetHashCode();

      // Tier 3: anything else with a type-assistant + write support.
      var assistant = Grasshopper2.Types.Assistant.TypeAssistantServer.FindByValue(item);
      if (assistant is not null && assistant.ZupportsReadWrite)
      {
        var node = GrasshopperIO.DataBase.Node.Create();
        assistant.Write(node, new GrasshopperIO.Name("value"), item);
        return node.GetHashCode();
      }

      // Tier 4: no way to serialise this item -> we can't detect
      // divergences for these. Return a sentinel that matches across
      // iterations so the parameter doesn't get marked invalid just
      // because we couldn't tell what changed.
      return int.MinValue;
    }

    /// <summary>
    /// True when validation is off, or when HashParameter never saw differing hashes for this
    /// parameter.
    /// </summary>
    public bool IsParameterHashValid(IParameter parameter)
    {
      if (_validationConflicts is null)
        return true;
      return !_validationConflicts.Contains(parameter.InstanceId);
    }

    public int InvalidParameters => _validationConflicts is null ? 0 : _validationConflicts.Count;
  }
}
