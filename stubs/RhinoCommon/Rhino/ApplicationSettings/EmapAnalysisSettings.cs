// Stand-in for the host SDK: Rhino.ApplicationSettings.EmapAnalysisSettings, the host's environment map
// settings, in memory. This stand-in host installs no environment map files, so both file lists are
// empty and no map is current until one is set.
namespace Rhino.ApplicationSettings
{
  public static class EmapAnalysisSettings
  {
    public static string FileName { get; set; }

    public static string[] GetFileNames() => new string[0];

    public static string[] GetDefaultFileNames() => new string[0];

    /// <summary>A copy of the current settings; changing it does not change the host's settings.</summary>
    public static EmapAnalysisSettingsState GetCurrentState() => new EmapAnalysisSettingsState { FileName = FileName };
  }
}
