/*
 * Localizes the command that returns editor text to its default size. The inherited base class
 * resets the zoom and reads Title, Description and the error text from this subclass.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.zoomResetCode")]
  public class CodeZoomResetCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeZoomResetCommand<TEditor> where TEditor : IEditor
  {
    public CodeZoomResetCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Reset Editor Zoom", 1441);
      Description = Rhino.UI.Localization.LocalizeString("Change editor text size back to default", 1442);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Resetting Zoom", 1443);
    }
  }
}
