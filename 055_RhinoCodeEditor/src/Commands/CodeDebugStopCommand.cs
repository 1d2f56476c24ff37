/*
 * Adds the Stop Debug command, bound to Shift+F5, with a localized title and description and no
 * long title. Keys is built from the Shortcut property. It supplies a localized message for
 * failures reported by the base stop command.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.debugStop")]
  public class CodeDebugStopCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.DebugStopCommand<TEditor> where TEditor : IEditor
  {
    public Keys Shortcut { get; }

    public CodeDebugStopCommand()
    {
      Shortcut = Eto.Forms.Keys.Shift | Eto.Forms.Keys.F5;
      Title = Rhino.UI.Localization.LocalizeString("Stop Debug", 657);
      Description = Rhino.UI.Localization.LocalizeString("Stop debugging", 658);
      Keys = new ShortKeys(Shortcut);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Stopping Debug", 659);
    }
  }
}
