/*
 * Toggles word-based autocompletion for the current script's language, and keeps the command
 * highlighted while that option is on. State updates and option updates both refresh the highlight
 * after the base handler runs. When no script is current, neither the toggle nor the highlight
 * changes.
 */
using RhinoCodeEditor.Attributes;

using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.toggleWordBasedComplete")]
sealed class ToggleWordBasedCompleteCommand : WithCodeCommand
{
  public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.EditingOptions;
  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange | StateScope.PreviewChanged;

  public ToggleWordBasedCompleteCommand()
  {
    Title = Localization.LocalizeString("Toggle Word-based Autocomplete", 511);
    Description = Localization.LocalizeString("Enable or disable autocompletion of words used in the script", 530);
  }

  public override Task ExecuteWith(RCE rce)
  {
    if (rce.GetModel().Codes.Current?.Code is Code code)
    {
      var current = rce.ActiveOptions.GetEditorOptions(code.Language.Id).CompleteOptions.WordBased;

      // An unset option counts as off, so it is toggled on.
      rce.ActiveOptions.ToggleWordBasedComplete(!(current ?? false));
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
      var option = rce.ActiveOptions.GetEditorOptions(code.Language.Id).CompleteOptions.WordBased;
      // An unset option reads as off here, the opposite default from the line-number and minimap
      // toggles. This agrees with the toggle, which turns an unset option on.
      Highlighted = option ?? false;
    }
  }
}
