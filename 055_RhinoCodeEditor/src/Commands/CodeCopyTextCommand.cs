/*
 * Adds an editor copy command whose shortcut combines the platform modifier from UI.Extensions
 * with C. It sends text to the clipboard through the SetClipboardText extension and supplies a
 * localized failure message.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.copySelected", (CommandExposure)3)]
  public class CodeCopyTextCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeCopyTextCommand<TEditor> where TEditor : IEditor
  {
    public Keys Shortcut { get; }

    public CodeCopyTextCommand()
    {
      Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.C;

      Title = Rhino.UI.Localization.LocalizeString("Copy", 176);
      Description = Rhino.UI.Localization.LocalizeString("Copy selected text", 177);
      // Keys is built from Shortcut, so Shortcut must be assigned before this line.
      Keys = new ShortKeys(Shortcut, true);
    }

    /// <summary>
    /// Takes the text handed over by the base copy command and passes it to the clipboard
    /// extension.
    /// </summary>
    protected override void CopyToClipboard(string text)
    {
      text.SetClipboardText();
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Copying Text", 643);
    }
  }
}
