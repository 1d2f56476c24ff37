/*
 * Toggles the minimap for the current script's language and keeps the command's highlighted state
 * matched to that option. State updates and option updates both call SetHighlighted after the base
 * handler runs. When no script is current, nothing changes.
 */
using RhinoCodeEditor.Attributes;

using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.toggleMinimap")]
sealed class ToggleMiniMapCommand : WithCodeCommand
{
  public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.EditingOptions;
  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange | StateScope.PreviewChanged;

  public ToggleMiniMapCommand()
  {
    Title = Localization.LocalizeString("Toggle Minimap", 188);
    Description = Localization.LocalizeString("Show or hide minimap", 189);
  }

  public override Task ExecuteWith(RCE rce)
  {
    if (rce.GetModel().Codes.Current?.Code is Code code)
    {
      var current = rce.ActiveOptions.GetEditorOptions(code.Language.Id).MiniMap;

      // An unset option counts as shown: null stays null after negation and becomes false, so the
      // first toggle hides the minimap.
      rce.ActiveOptions.ToggleMiniMap(!current ?? false);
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
      var option = rce.ActiveOptions.GetEditorOptions(code.Language.Id).MiniMap;
      // An unset option shows as highlighted, which matches the toggle turning it off.
      Highlighted = option ?? true;
    }
  }
}
