/*
 * Flips auto-completion for the language of the current script: it reads that language's editor
 * option and writes the opposite value back through the active options.
 */
using RhinoCodeEditor.Attributes;

using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.toggleCompletions")]
sealed class ToggleCompletionsCommand : WithCodeCommand
{
  public ToggleCompletionsCommand()
  {
    Title = Localization.LocalizeString("Toggle Completions", 182);
    Description = Localization.LocalizeString("Enable or disable language auto-completion", 183);
  }

  public override Task ExecuteWith(RCE rce)
  {
    var language = rce.GetModel().Codes.Current.Code.Language.Id;
    var current = rce.ActiveOptions.GetEditorOptions(language).Completion;

    // The lifted negation turns true into false and false into true; an unset value stays null and
    // then becomes false.
    rce.ActiveOptions.ToggleCompletion(!current ?? false);

    return Task.CompletedTask;
  }
}
