// Stand-in for the host SDK: Rhino.ApplicationSettings.ModelAidSettings, the host's modelling aids, in memory.
namespace Rhino.ApplicationSettings
{
  public static class ModelAidSettings
  {
    /// <summary>The ortho snap angle in degrees; the host's default is 90.</summary>
    public static double OrthoAngle { get; set; } = 90.0;
  }
}
