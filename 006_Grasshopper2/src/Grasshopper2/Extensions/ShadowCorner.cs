namespace Grasshopper2.Extensions
{
  /// <summary>
  /// The rectangle corner an outside corner shadow is drawn at.
  /// </summary>
  public enum ShadowCorner
  {
    TopLeft,
    TopRight,
    BottomRight,
    BottomLeft
  }
}
