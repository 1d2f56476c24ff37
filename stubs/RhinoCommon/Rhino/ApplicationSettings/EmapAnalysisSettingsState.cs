// Stand-in for the host SDK: Rhino.ApplicationSettings.EmapAnalysisSettingsState, a copy of the host's
// environment map settings.
namespace Rhino.ApplicationSettings
{
  public class EmapAnalysisSettingsState
  {
    public string FileName { get; set; }
  }
}
