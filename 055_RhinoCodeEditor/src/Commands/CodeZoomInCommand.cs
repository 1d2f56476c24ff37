/*
 * Localizes the command that makes editor text larger. The inherited base class changes the zoom
 * and reads Title, Description and GetErrorMessage from this subclass.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.zoomInCode")]
  public class CodeZoomInCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeZoomInCommand<TEditor> where TEditor : IEditor
  {
    public CodeZoomInCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Zoom In Editor", 745);
      Description = Rhino.UI.Localization.LocalizeString("Make editor text larger", 746);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Zooming In", 747);
    }
  }
}
