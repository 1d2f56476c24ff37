/*
 * Enum of four access modes, from CachedOnly through to PrettyNow.
 */
namespace Grasshopper2.Imaging
{
  public enum TextureCacheAccess
  {
    CachedOnly,
    QuickWillDo,
    QuickNowPrettyLater,
    PrettyNow
  }
}
