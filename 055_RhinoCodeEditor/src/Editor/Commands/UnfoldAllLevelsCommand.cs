/*
 * Unfolds every folded block, at all nesting levels, in the current script, and does nothing when
 * no script is current.
 */
using RhinoCodeEditor.Attributes;

using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.unfoldAllLevels")]
sealed class UnfoldAllLevelsCommand : WithCodeCommand
{
  /// <summary>
  /// This override has no initializer, so the scope stays at the enum's default value.
  /// </summary>
  public override OptionsScope OptionsScope { get; protected set; }

  public UnfoldAllLevelsCommand()
  {
    Title = Localization.LocalizeString("Unfold All", 663);
    Description = Localization.LocalizeString("Unfold all folded blocks (All levels)", 664);
  }

  public override async Task ExecuteWith(RCE rce)
  {
    if (rce.GetModel().Codes.Current?.Code is Code code)
      await rce.GetModel().Codes.UnfoldAll(code);
  }
}
