/*
 * Adds the debugger Step Out command, bound to Shift+F11, with a localized short title, long title
 * and description. It also supplies a localized message for failures reported by the base step-out
 * command.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.debugStepOut")]
  public class CodeDebugStepOutCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.DebugStepOutCommand<TEditor> where TEditor : IEditor
  {
    public Keys Shortcut { get; }

    public CodeDebugStepOutCommand()
    {
      Shortcut = Eto.Forms.Keys.Shift | Eto.Forms.Keys.F11;
      Title = Rhino.UI.Localization.LocalizeString("Step Out", 649);
      LongTitle = Rhino.UI.Localization.LocalizeString("Debug: Step Out", 650);
      Description = Rhino.UI.Localization.LocalizeString("Step out of current scope", 651);
      // Keys wraps Shortcut, so Shortcut must be assigned before this line.
      Keys = new ShortKeys(Shortcut);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Stepping Out", 652);
    }
  }
}
