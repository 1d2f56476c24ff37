namespace Grasshopper2.Data;

/// <summary>
/// Specify how paths are interrogated in an Paths instance.
/// </summary>
public enum PathsIndexing
{
  /// <summary>
  /// If a path is requested out of range, null will be returned.
  /// </summary>
  Null = 0,

  /// <summary>
  /// If a path is requested out of range, the invalid argument exception will be thrown.
  /// </summary>
  Throw = 1,

  /// <summary>
  /// If a path is requested out of range, null will be returned, but also an implied branch will be returned.
  /// </summary>
  Implied = 2
}
