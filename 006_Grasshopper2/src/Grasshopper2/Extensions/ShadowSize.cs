namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Width of a drawn shadow band: 16, 32 or 96 pixels.
  /// </summary>
  public enum ShadowSize
  {
    Narrow,
    Medium,
    Long
  }
}
