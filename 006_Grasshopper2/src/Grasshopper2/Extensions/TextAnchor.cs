namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Defines where text will be placed relative to an anchor point.
  /// </summary>
  public enum TextAnchor
  {
    LowerLeft,
    CentreLeft,
    UpperLeft,
    LowerMiddle,
    CentreMiddle,
    UpperMiddle,
    LowerRight,
    CentreRight,
    UpperRight,
  }
}
