/*
 * Toggles autocompletion inside function signature help for the current script's language, and
 * keeps the command highlighted while that option is on. State updates and option updates both
 * refresh the highlight after the base handler runs. When no script is current, neither the toggle
 * nor the highlight changes.
 */
using RhinoCodeEditor.Attributes;

using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.toggleNestedComplete")]
sealed class ToggleNestedCompleteCommand : WithCodeCommand
{
  public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.EditingOptions;
  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange | StateScope.PreviewChanged;

  public ToggleNestedCompleteCommand()
  {
    Title = Localization.LocalizeString("Toggle Autocomplete in Function Help", 364);
    Description = Localization.LocalizeString("Enable or disable autocompletion during function signature completion", 387);
  }

  public override Task ExecuteWith(RCE rce)
  {
    if (rce.GetModel().Codes.Current?.Code is Code code)
    {
      var current = rce.ActiveOptions.GetEditorOptions(code.Language.Id).CompleteOptions.Nested;

      // An unset option counts as off, so it is toggled on.
      rce.ActiveOptions.ToggleNestedComplete(!(current ?? false));
    }

    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    SetHighlighted(rce);
  }

  public override void UpdateOptions(RCE rce)
  {
    base.UpdateOptions(rce);
    SetHighlighted(rce);
  }

  private void SetHighlighted(RCE rce)
  {
    if (rce.GetModel().Codes.Current?.Code is Code code)
    {
      var option = rce.ActiveOptions.GetEditorOptions(code.Language.Id).CompleteOptions.Nested;
      // An unset option reads as off here, the opposite default from the line-number and minimap
      // toggles. This agrees with the toggle, which turns an unset option on.
      Highlighted = option ?? false;
    }
  }
}
