/*
 * Unfolds all marked regions in the current script by awaiting the model's UnfoldRegions, and does
 * nothing when no script is current.
 */
using RhinoCodeEditor.Attributes;

using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.unfoldAllMarkedRegions")]
sealed class UnfoldAllMarkedRegionsCommand : WithCodeCommand
{
  /// <summary>
  /// This override has no initializer, so the scope stays at the enum's default value.
  /// </summary>
  public override OptionsScope OptionsScope { get; protected set; }

  public UnfoldAllMarkedRegionsCommand()
  {
    Title = Localization.LocalizeString("Unfold All Regions", 613);
    Description = Localization.LocalizeString("Unfold all marked regions in the active script", 614);
  }

  public override async Task ExecuteWith(RCE rce)
  {
    if (rce.GetModel().Codes.Current?.Code is Code code)
      await rce.GetModel().Codes.UnfoldRegions(code);
  }
}
