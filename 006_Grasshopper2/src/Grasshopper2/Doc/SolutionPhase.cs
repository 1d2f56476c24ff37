namespace Grasshopper2.Doc
{
  /// <summary>
  /// The phases a solution passes through: Required until it starts, Running, Ending while the
  /// completion handlers run, then one of the final phases Completed, Cancelled or Faulted.
  /// </summary>
  public enum SolutionPhase
  {
    Required,
    Running,
    Ending,
    Completed,
    Cancelled,
    Faulted
  }
}
