/*
 * Rewrites the selected text of the current script in snake case by awaiting the model's
 * TransformSelectedToCase, and does nothing when no script is current.
 */
using RhinoCodeEditor.Attributes;

using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.transformSelectedToSnake")]
sealed class TransformSelectedToSnakeCommand : WithCodeCommand
{
  /// <summary>
  /// This override has no initializer, so the scope stays at the enum's default value.
  /// </summary>
  public override OptionsScope OptionsScope { get; protected set; }
  public TransformSelectedToSnakeCommand()
  {
    Title = Localization.LocalizeString("Transform To Snake Case", 607);
    Description = Localization.LocalizeString("Transform selected text to snake case", 608);
  }

  public override async Task ExecuteWith(RCE rce)
  {
    if (rce.GetModel().Codes.Current?.Code is Code code)
      await rce.GetModel().Codes.TransformSelectedToCase(code, Rhino.Runtime.Code.Editing.TextCasing.Snake);
  }
}
