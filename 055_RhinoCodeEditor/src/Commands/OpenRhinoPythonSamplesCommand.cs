/*
 * Opens the Rhino.Python online samples page in the browser. The fixed address goes to the
 * OpenUrlCommand base constructor, and only the localized title and description are set here.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.openRhinoPythonSamples", CommandExposure.Public)]
  public class OpenRhinoPythonSamplesCommand<TEditor> : OpenUrlCommand where TEditor : IEditor
  {
    public OpenRhinoPythonSamplesCommand()
      : base("https://developer.example/samples/#rhinopython")
    {
      Title = Rhino.UI.Localization.LocalizeString("Rhino.Python Samples...", 521);
      Description = Rhino.UI.Localization.LocalizeString("Open Rhino.Python online samples in browser", 522);
    }
  }
}
