using System;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Represents a record of solution at the end of its execution
  /// </summary>
  public class SolutionRecord
  {
    public SolutionRecord(Solution solution)
    {
      if (solution is null) throw new ArgumentNullException(nameof(solution));

      var state = solution.State;
      // A record can only be made once the solution has reached Completed, Cancelled or Faulted.
      switch (state)
      {
        case SolutionState.Required:
        case SolutionState.Running:
        case SolutionState.Ending:
          throw new ArgumentException($"{solution.State} is not a valid solution culmination state.");
      }

      StartTime = solution.Time;
      EndTime = DateTime.UtcNow;
      // Keeps Duration from going negative if the system clock goes backwards.
      if (EndTime < StartTime)
        EndTime = StartTime;

      SolutionId = solution.Id;
      // ExpiredCount, SolvedCount and Progress are never assigned here and stay 0.
      Culmination = solution.State;
    }

    /// <summary>
    /// The id of the solution represented by this record.
    /// </summary>
    public SolutionId SolutionId { get; }

    /// <summary>
    /// StartTime of the represented solution
    /// </summary>
    public DateTime StartTime { get; }

    /// <summary>
    /// EndTime of the represented solution
    /// </summary>
    public DateTime EndTime { get; }

    /// <summary>
    /// Gets the duration of the represented solution
    /// </summary>
    public TimeSpan Duration => EndTime - StartTime;

    /// <summary>
    /// How the solution culminated.
    /// </summary>
    public SolutionState Culmination { get; }

    /// <summary>
    /// The number of expired components in the represented solution
    /// </summary>
    public int ExpiredCount { get; }

    /// <summary>
    /// The number of solved components in the represented solution
    /// </summary>
    public int SolvedCount { get; }

    /// <summary>
    /// The progress achieved by the represented solution
    /// </summary>
    public int Progress { get; }
  }
}
