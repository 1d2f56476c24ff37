// Stand-in for the host SDK: Rhino.UI.Runtime.EtoStyles, the host's own styles for an Eto platform.
// The stand-in's theme has no platform styles to add.
namespace Rhino.UI.Runtime
{
  public static class EtoStyles
  {
    public static void Apply(Eto.Platform platform) { }
  }
}
