/*
 * Adds the debugger Continue command, bound to F5, with a localized short title, long title and
 * description. It also supplies a localized message for failures reported by the base continue
 * command.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.debugContinue")]
  public class CodeDebugContinueCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.DebugContinueCommand<TEditor> where TEditor : IEditor
  {
    public Keys Shortcut { get; }

    public CodeDebugContinueCommand()
    {
      Shortcut = Eto.Forms.Keys.F5;

      Title = Rhino.UI.Localization.LocalizeString("Continue", 622);
      LongTitle = Rhino.UI.Localization.LocalizeString("Debug: Continue", 623);
      Description = Rhino.UI.Localization.LocalizeString("Continue debugging", 624);
      // Keys is built from Shortcut, so Shortcut has to be set first.
      Keys = new ShortKeys(Shortcut);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Continuing Debug", 625);
    }
  }
}
