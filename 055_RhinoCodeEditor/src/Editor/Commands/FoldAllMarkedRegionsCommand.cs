/*
 * Folds every marked region of the active script by awaiting the model's FoldRegions on its code.
 * When there is no active script, the command returns without doing anything.
 */
using System.Threading.Tasks;

using Eto.Forms;

using RhinoCodeEditor.Attributes;

using Rhino.Runtime.Code.Editor;
using Rhino.UI;

#pragma warning disable RCS1194

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
///   Defines a command which folds all marked regions in the active script.
/// </summary>
[CommandId("editor.foldAllMarkedRegions")]
sealed class FoldAllMarkedRegionsCommand : WithCodeCommand
{
  /// <inheritdoc />
  public override OptionsScope OptionsScope { get; protected set; }

  public FoldAllMarkedRegionsCommand()
  {
    Title       = Localization.LocalizeString("Fold All Regions", 601);
    Description = Localization.LocalizeString("Fold all marked regions in the active script", 602);
  }

  /// <inheritdoc />
  public override async Task ExecuteWith(RCE rce)
  {
    // The pattern match both checks that a script is active and captures its code for the call.
    if (rce.GetModel().Codes.Current?.Code is { } code)
      await rce.GetModel().Codes.FoldRegions(code);
  }
}
