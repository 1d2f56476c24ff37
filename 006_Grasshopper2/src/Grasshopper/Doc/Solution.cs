using Eto.Drawing;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.UI;
using Grasshopper.UI.Canvas;
using System;
using System.Linq;
using System.Threading;

namespace Grasshopper.Doc
{
  /// <summary>
  /// <para>
  /// The solution class represents a time-stamped solution.
  /// Every time a solution change is triggered, the document will be informed of this.
  /// </para>
  /// <para>
  /// State changes within the solution are sent across to any listeners with the best effort.
  /// </para>
  /// </summary>
  public sealed class Solution
  {
    /// <summary>
    /// Snapshot taken at construction and sorted by SortComputableObjects; objects added later are
    /// not part of this solution.
    /// </summary>
    internal readonly (IDocumentObject, bool)[] _computable;
    internal readonly IParameter[] _pins;

    private readonly object _solutionLock = new object();
    private int _progressCounter;
    private readonly int _progressTarget;

    /// <summary>
    /// Initializes a new instance of the Solution class.
    /// </summary>
    /// <param name="document"></param>
    /// <param name="id"></param>
    public Solution(Document document, SolutionId id)
    : this(document, id, null) { }

    /// <summary>
    /// Initializes a new instance of the Solution class.
    /// </summary>
    /// <param name="document"></param>
    /// <param name="id"></param>
    /// <param name="source"></param>
    public Solution(Document document, SolutionId id, CancellationTokenSource source)
    {
      Time = DateTime.UtcNow;

      if (!id.IsValid) throw new ArgumentException("Only valid ids are allowed.");
      if (document is null) throw new ArgumentNullException(nameof(document));

      Id = id;
      Document = document;
      State = SolutionState.Required;

      Source = source ?? new CancellationTokenSource();
      Token = Source.Token;

      if (Token.CanBeCanceled)
      {
        // Cancelling the token from outside goes through the same one-way state change as
        // Cancelled(); the event is raised outside the lock.
        Token.Register(() =>
        {
          SolutionState before;
          lock (_solutionLock)
          {
            before = State;
            switch (before)
            {
              case SolutionState.Faulted:
              case SolutionState.Completed:
              case SolutionState.Cancelled:
                return; // Make sure we don't set a final state twice

              default:
                State = SolutionState.Cancelled;
                break; // From the inside
            }
          }
          OnStateChanged(before, SolutionState.Cancelled);
        });
      }

      // Take snapshot of all components at solution start
      var pins = new System.Collections.Generic.List<IParameter>();
      foreach (var pin in Document.Objects.Pins)
      {
        // Only pins whose phase is not yet Completed are kept.
        if (pin is IParameter param && param.Phase != Phase.Completed)
          pins.Add(param);
      }
      _pins = pins.ToArray();
      _computable = document.Objects.ComputableObjects;
      // Each object counts two steps, one at begin and one at end of solving. Math.Max keeps the
      // target at least 1 so progress never divides by zero; 5 objects give a target of 10.
      _progressTarget = Math.Max(1, _computable.Length * 2);
      SortComputableObjects();
    }

    private void SortComputableObjects()
    {
      // Calculate order, EXPENSIVE LAST!
      // Small graphs it doesn't really matter, but for complex and many graphs
      // we want the screen to update as fast as possible.

      var visibleFrame = new RectangleF(-100000, 0.00001f, 0, 0); // Just something that will always be outside the visible frame.
      var canvas = Editor.Instance?.Canvas;
      if (canvas is not null && canvas.Document == Document)
        visibleFrame = canvas.VisibleFrame;

      // Sort keys: -2 s for priority objects in view, -1 s for other priority objects, else the
      // duration of the last run, with 1 s when no duration is known.
      var span = new TimeSpan[_computable.Length];
      for (var i = 0; i < _computable.Length; i++)
      {
        if (_computable[i].Item1 is ISolutionPriority)
        {
          // Give priority objects a massive headstart.
          // Also if the component is visible, give it priority so that the user gets immediate feedback.
          if (visibleFrame.Intersects(_computable[i].Item1.Attributes.Bounds))
            span[i] = TimeSpan.FromSeconds(-2); // If the priority component is visible, run this solution immediately!
          else
            span[i] = TimeSpan.FromSeconds(-1); // Run before anything else under normal circumstances.
          continue;
        }

        var objectState = _computable[i].Item1.State;
        if (objectState is null || objectState.Data is null)
        {
          span[i] = TimeSpan.FromSeconds(1); // If the object has no state then give it an arbitrary timespan average amount.
          continue;
        }

        span[i] = objectState.Data.Duration;
        // An unknown duration is stored as TimeSpan.MinValue (see SolutionData.Empty), which is
        // negative.
        if (span[i].Ticks < 0)
          span[i] = TimeSpan.FromSeconds(1); // The object has no known timing - so give it an arbitrary timespan average amount.
      }

      // Sorts _computable in place by the keys, so the quickest objects come first and the most
      // expensive last.
      Array.Sort(span, _computable);
    }

    public event EventHandler<BeforeAfterEventArgs<Solution, SolutionState>> StateChanged;
    private void OnStateChanged(SolutionState before, SolutionState after)
    {
      StateChanged?.Invoke(this, new BeforeAfterEventArgs<Solution, SolutionState>(this, before, after));
    }

    internal CancellationTokenSource Source { get; }
    public CancellationToken Token { get; }

    internal void Running()
    {
      lock (_solutionLock)
      {
        // Only Required can move to Running; any other state leaves without raising an event.
        if (State == SolutionState.Required)
          State = SolutionState.Running;
        else return; // Don't issue even notification
      }
      OnStateChanged(SolutionState.Required, SolutionState.Running);
    }

    internal void Ending()
    {
      lock (_solutionLock)
      {
        if (State == SolutionState.Running)
          State = SolutionState.Ending;
        else return; // We never started running, and therefore it cannot end, so don't issue even a notification
      }
      StateChanged?.Invoke(this, new BeforeAfterEventArgs<Solution, SolutionState>(this, SolutionState.Running, SolutionState.Ending));
    }

    internal void Completed()
    {
      SolutionState before;
      lock (_solutionLock)
      {
        before = State;
        switch (before)
        {
          case SolutionState.Faulted:
          case SolutionState.Completed:
          case SolutionState.Cancelled:
            return; // Make sure we don't set a final state twice

          default:
            State = SolutionState.Completed;
            break; // From the inside
        }
      }
      OnStateChanged(before, SolutionState.Completed);
    }

    /// <summary>
    /// A fault also cancels the token and records the id as cancelled, so work still running sees
    /// it. The token callback then finds a final state and raises nothing more.
    /// </summary>
    internal void Faulted()
    {
      SolutionState before;
      lock (_solutionLock)
      {
        before = State;
        switch (before)
        {
          case SolutionState.Faulted:
          case SolutionState.Completed:
          case SolutionState.Cancelled:
            return; // Make sure we don't set a final state twice

          default:
            State = SolutionState.Faulted;
            break; // From the inside
        }
      }

      OnStateChanged(before, SolutionState.Faulted);
      Source.Cancel();
      SolutionId.Cancel(Id);
    }

    public void Cancelled()
    {
      SolutionState before;
      lock (_solutionLock)
      {
        before = State;
        switch (before)
        {
          case SolutionState.Faulted:
          case SolutionState.Completed:
          case SolutionState.Cancelled:
            return; // Make sure we don't set a final state twice

          default:
            State = SolutionState.Cancelled;
            break; // From the inside
        }
      }

      OnStateChanged(before, SolutionState.Cancelled);
      Source.Cancel();
      SolutionId.Cancel(Id);
    }

    public override string ToString()
    {
      switch (State)
      {
        case SolutionState.Required:
          return $"Solution {Id}: required";

        case SolutionState.Running:
          return $"Solution {Id}: running";

        case SolutionState.Ending:
          return $"Solution {Id}: ending";

        case SolutionState.Completed:
          return $"Solution {Id}: completed";

        case SolutionState.Cancelled:
          return $"Solution {Id}: cancelled";

        case SolutionState.Faulted:
          return $"Solution {Id}: faulted";

        default:
          return $"Solution {Id}: {State}";
      }
    }

    /// <summary>
    /// Gets the identifier for this solution. Identifiers are always positive increments.
    /// </summary>
    public SolutionId Id { get; }

    /// <summary>
    /// Gets the timestamp associated with this solution. Timestamps are guaranteed to increment.
    /// </summary>
    public DateTime Time { get; }

    /// <summary>
    /// Gets the time lived by this solution.
    /// </summary>
    public TimeSpan Age => DateTime.UtcNow - Time;

    /// <summary>
    /// Gets the document this solution corresponds to.
    /// </summary>
    public Document Document { get; }

    /// <summary>
    /// Gets the state of this solution instance. 
    /// Solution state is monotonic, it can only 'increment', starting at <see cref="SolutionState.Required"/> 
    /// and ending with one of the 'completed' state: <see cref="SolutionState.Completed"/>, 
    /// <see cref="SolutionState.Cancelled"/> or <see cref="SolutionState.Faulted"/>.
    /// </summary>
    public SolutionState State { get; private set; }

    /// <summary>
    /// Gets a count of the currently available computable components.
    /// </summary>
    public int ComputableCount => _computable.Length;

    internal void BeginSolvingObject(IDocumentObject a)
    {
      Interlocked.Increment(ref _progressCounter);
    }

    internal void EndSolvingObject(IDocumentObject a)
    {
      Interlocked.Increment(ref _progressCounter);
    }

    public int OverallProgress
    {
      get
      {
        switch (State)
        {
          case SolutionState.Required:
            return 0;

          case SolutionState.Running:
            // Clipped to 1..99 while running, so 100 is only shown once running has ended. With a
            // target of 10 and 3 steps done this gives 30.
            return ((int)(100.0 * (double)_progressCounter / _progressTarget)).Clip(1, 99);

          case SolutionState.Ending:
            return 100;

          case SolutionState.Completed:
          case SolutionState.Cancelled:
          case SolutionState.Faulted:
            return 100;
        }
        // Only reached for a state not named in the switch.
        return 50;
      }
    }
  }
}
