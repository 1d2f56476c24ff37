namespace Grasshopper2.Doc
{
  /// <summary>
  /// Immutable snapshot of the solution server state. Either solution may be null.
  /// </summary>
  public sealed class ServerState
  {
    public readonly Solution MostRecentlyCompleted;

    public readonly Solution CurrentlyRunning;

    public readonly SolutionPhase Phase;

    // Last known solution id, with fallbacks. Preferred source is
    // currently-running id, then mostRecentlyCompleted id, then none.
    public readonly SolutionId RelevantId;

    public ServerState(Solution mostRecent, Solution current, SolutionPhase phase)
    {
      MostRecentlyCompleted = mostRecent;
      CurrentlyRunning = current;
      Phase = phase;

      // The running solution takes precedence, so its id is reported even when an older completed
      // one exists.
      if (current is not null) RelevantId = current.Id;
      else if (mostRecent is not null) RelevantId = mostRecent.Id;
      else RelevantId = SolutionId.None;
    }
  }
}
