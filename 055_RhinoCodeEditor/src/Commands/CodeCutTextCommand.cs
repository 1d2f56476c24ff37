/*
 * Adds an editor cut command whose shortcut combines the platform modifier from UI.Extensions with
 * X. It sends text to the clipboard through the SetClipboardText extension and supplies a
 * localized failure message.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.cutSelected", (CommandExposure)3)]
  public class CodeCutTextCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeCutTextCommand<TEditor> where TEditor : IEditor
  {
    public Keys Shortcut { get; }

    public CodeCutTextCommand()
    {
      Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.X;

      Title = Rhino.UI.Localization.LocalizeString("Cut", 178);
      Description = Rhino.UI.Localization.LocalizeString("Cut selected text", 179);
      // Keys is built from Shortcut, so Shortcut must be assigned before this line.
      Keys = new ShortKeys(Shortcut, true);
    }

    /// <summary>
    /// Takes the text handed over by the base cut command and passes it to the clipboard extension.
    /// </summary>
    protected override void CopyToClipboard(string text)
    {
      text.SetClipboardText();
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Cutting Text", 642);
    }
  }
}
