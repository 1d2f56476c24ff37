/*
 * Adds the debugger Step Over command, bound to F10, with a localized short title, long title and
 * description. It also supplies a localized message for failures reported by the base step-over
 * command.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.debugStepOver")]
  public class CodeDebugStepOverCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.DebugStepOverCommand<TEditor> where TEditor : IEditor
  {
    public Keys Shortcut { get; }

    public CodeDebugStepOverCommand()
    {
      Shortcut = Eto.Forms.Keys.F10;
      Title = Rhino.UI.Localization.LocalizeString("Step Over", 626);
      LongTitle = Rhino.UI.Localization.LocalizeString("Debug: Step Over", 627);
      Description = Rhino.UI.Localization.LocalizeString("Step over next instruction", 628);
      // Keys wraps Shortcut, so Shortcut must be assigned before this line.
      Keys = new ShortKeys(Shortcut);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Stepping Over", 629);
    }
  }
}
