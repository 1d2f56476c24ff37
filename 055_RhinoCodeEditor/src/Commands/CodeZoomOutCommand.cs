/*
 * Localizes the command that makes editor text smaller. The inherited base class changes the zoom
 * and reads Title, Description and GetErrorMessage from this subclass.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.zoomOutCode")]
  public class CodeZoomOutCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeZoomOutCommand<TEditor> where TEditor : IEditor
  {
    public CodeZoomOutCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Zoom Out Editor", 1438);
      Description = Rhino.UI.Localization.LocalizeString("Make editor text smaller", 1439);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Zooming Out", 1440);
    }
  }
}
