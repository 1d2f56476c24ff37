namespace Grasshopper.Extensions;

/// <summary>
/// String pattern.
/// </summary>
internal sealed class StringPattern
{
  /// <summary>
  /// Creates a new pattern.
  /// </summary>
  public StringPattern()
  {

  }
}
