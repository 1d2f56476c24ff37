namespace Grasshopper2.Doc
{
  /// <summary>
  /// Marks objects that a solution computes before all others, those visible on the canvas first.
  /// </summary>
  public interface ISolutionPriority
  {
  }
}
