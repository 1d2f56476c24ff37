/*
 * Adds the debugger Step Into command, bound to F11, with a localized short title, long title and
 * description. It also supplies a localized message for failures reported by the base step-into
 * command.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.debugStepInto")]
  public class CodeDebugStepIntoCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.DebugStepIntoCommand<TEditor> where TEditor : IEditor
  {
    public Keys Shortcut { get; }

    public CodeDebugStepIntoCommand()
    {
      Shortcut = Eto.Forms.Keys.F11;
      Title = Rhino.UI.Localization.LocalizeString("Step Into", 630);
      LongTitle = Rhino.UI.Localization.LocalizeString("Debug: Step Into", 637);
      Description = Rhino.UI.Localization.LocalizeString("Step into function/method call", 639);
      // Keys wraps Shortcut, so Shortcut must be assigned before this line.
      Keys = new ShortKeys(Shortcut);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Stepping Into", 641);
    }
  }
}
