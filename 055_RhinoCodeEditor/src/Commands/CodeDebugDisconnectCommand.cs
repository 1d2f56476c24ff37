/*
 * Adds the command that disconnects the debugger and lets the script run to its end. It sets only
 * the localized title and description, with no shortcut, and supplies a localized failure message.
 */
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.disconnect")]
  public class CodeDebugDisconnectCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.DebugDisconnectCommand<TEditor> where TEditor : IEditor
  {
    public CodeDebugDisconnectCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Run To End", 660);
      Description = Rhino.UI.Localization.LocalizeString("Disconnect debugger and run until script ends", 661);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Disconnecting Debugger", 662);
    }
  }
}
