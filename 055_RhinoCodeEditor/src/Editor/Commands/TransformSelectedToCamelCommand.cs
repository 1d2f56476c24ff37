/*
 * Rewrites the selected text of the current script in camel case by awaiting the model's
 * TransformSelectedToCase, and does nothing when no script is current.
 */
using RhinoCodeEditor.Attributes;

using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.transformSelectedToCamel")]
sealed class TransformSelectedToCamelCommand : WithCodeCommand
{
  /// <summary>
  /// This override has no initializer, so the scope stays at the enum's default value.
  /// </summary>
  public override OptionsScope OptionsScope { get; protected set; }

  public TransformSelectedToCamelCommand()
  {
    Title = Localization.LocalizeString("Transform To Camel Case", 603);
    Description = Localization.LocalizeString("Transform selected text to camel case", 604);
  }

  public override async Task ExecuteWith(RCE rce)
  {
    if (rce.GetModel().Codes.Current?.Code is Code code)
      await rce.GetModel().Codes.TransformSelectedToCase(code, Rhino.Runtime.Code.Editing.TextCasing.Camel);
  }
}
