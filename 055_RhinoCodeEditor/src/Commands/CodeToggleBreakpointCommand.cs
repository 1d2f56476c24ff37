/*
 * Supplies the localized title, description and error text for toggling a breakpoint on the
 * current script line. The inherited base class adds or removes the breakpoint and reads these
 * values.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.toggleBreakpoint")]
  public class CodeToggleBreakpointCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeToggleBreakpointCommand<TEditor> where TEditor : IEditor
  {
    public CodeToggleBreakpointCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Toggle Breakpoint", 742);
      Description = Rhino.UI.Localization.LocalizeString("Toggle breakpoint on current script line", 743);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Toggling Breakpoint", 744);
    }
  }
}
