// Stand-in for the host SDK: Rhino.UI.Runtime.EtoStyles, the host's own styles for an Eto platform.
// The stand-in's theme has no platform styles to add.
namespace Rhino.UI.Runtime
{
  public static class EtoStyles
  {
    public static void Apply(Eto.Platform platform) { }

    /// <summary>Which of the host's optional styles a platform applies; the stand-in turns none on.</summary>
    [System.Flags]
    public enum EtoStyleFeatures
    {
      None = 0,
      RhinoPanels = 1,
      SmallerButtonText = 2,
      RightAligned = 4,
    }

    public static EtoStyleFeatures Features { get; set; }
  }
}
