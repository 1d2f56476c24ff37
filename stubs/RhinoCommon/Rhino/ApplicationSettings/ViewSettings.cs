// Stand-in for the host SDK: Rhino.ApplicationSettings.ViewSettings, the host's view settings, in memory.
namespace Rhino.ApplicationSettings
{
  public static class ViewSettings
  {
    /// <summary>The zoom factor of one mouse wheel step; the host's default is 2.</summary>
    public static double ZoomScale { get; set; } = 2.0;
  }
}
