namespace Grasshopper2.Framework
{
  /// <summary>
  /// How well a plugin's runtime fits the host's. Ordered so that a greater value is a better fit.
  /// </summary>
  public enum RuntimeFitness
  {
    Incompatible,
    Fallback,
    Native
  }
}
