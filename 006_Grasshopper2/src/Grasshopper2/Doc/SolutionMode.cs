namespace Grasshopper2.Doc
{
  /// <summary>
  /// How a solution runs. Validating solutions also hash every parameter so that conflicting
  /// results can be reported; ValidatingSafe solutions validate and never run multi-threaded.
  /// </summary>
  public enum SolutionMode
  {
    Regular,
    Validating,
    ValidatingSafe
  }
}
