/*
 * Supplies the localized title, description and error text for resetting all debugger panels. The
 * inherited base class performs the reset and reads these values, and this class holds no state of
 * its own.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.resetDebuggerResults")]
  public class CodeResetDebuggerResultsCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeResetDebuggerResultsCommand<TEditor> where TEditor : IEditor
  {
    public CodeResetDebuggerResultsCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Reset Debugger", 537);
      Description = Rhino.UI.Localization.LocalizeString("Reset all debugger panels", 539);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Resetting Debugger", 540);
    }
  }
}
