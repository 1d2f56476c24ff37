/*
 * Opens the Rhino.Python online guide in the browser. The fixed address is given to the
 * OpenUrlCommand base constructor, and this class supplies only the localized title and
 * description.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.openRhinoPythonGuide", CommandExposure.Public)]
  public class OpenRhinoPythonGuideCommand<TEditor> : OpenUrlCommand where TEditor : IEditor
  {
    public OpenRhinoPythonGuideCommand()
      : base("https://developer.example/guides/rhinopython/")
    {
      Title = Rhino.UI.Localization.LocalizeString("Rhino.Python Online...", 519);
      Description = Rhino.UI.Localization.LocalizeString("Open Rhino.Python online guide in browser", 520);
    }
  }
}
