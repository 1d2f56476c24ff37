/*
 * Supplies the localized labels for turning on or off the switch to the variables panel when
 * debugging starts. The inherited base class flips the setting and reads these values.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.toggleShowVarsOnDebug")]
  public class ToggleShowVariablesOnDebugCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ToggleShowVariablesOnDebugCommand<TEditor> where TEditor : IEditor
  {
    public ToggleShowVariablesOnDebugCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Toggle Show Variables On Debug", 490);
      Description = Rhino.UI.Localization.LocalizeString("Enable or disable switching to variables panel when debugging starts.", 491);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Toggling Show Variables On Debug", 492);
    }
  }
}
