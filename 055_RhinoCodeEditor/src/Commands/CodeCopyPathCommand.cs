/*
 * Localizes the copy-script-path command and sends its clipboard write through the
 * SetClipboardText extension. The base class gets the path and passes it to CopyToClipboard.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;
  using RhinoCodeEditor.UI;

  [CommandIdentity("editor.copyCodePath")]
  public class CodeCopyPathCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeCopyPathCommand<TEditor> where TEditor : IEditor
  {
    public CodeCopyPathCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Copy Path", 564);
      Description = Rhino.UI.Localization.LocalizeString("Copy path of script to clipboard", 565);
    }

    /// <summary>
    /// The text goes straight to the clipboard extension with no check here, so an empty path is
    /// passed on unchanged.
    /// </summary>
    protected override void CopyToClipboard(string text)
    {
      text.SetClipboardText();
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Copying Script Path", 566);
    }
  }
}
