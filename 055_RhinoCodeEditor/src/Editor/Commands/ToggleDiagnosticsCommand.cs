/*
 * Flips language diagnostics for the current script's language: it reads that language's editor
 * option and writes the opposite value back through the active options.
 */
using RhinoCodeEditor.Attributes;

using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.toggleDiagnostics")]
sealed class ToggleDiagnosticsCommand : WithCodeCommand
{
  public ToggleDiagnosticsCommand()
  {
    Title = Localization.LocalizeString("Toggle Diagnostics", 184);
    Description = Localization.LocalizeString("Enable or disable language diagnostics (linting)", 185);
  }

  public override Task ExecuteWith(RCE rce)
  {
    var language = rce.GetModel().Codes.Current.Code.Language.Id;
    var current = rce.ActiveOptions.GetEditorOptions(language).Diagnostics;

    // The lifted negation turns true into false and false into true; an unset value stays null and
    // then becomes false.
    rce.ActiveOptions.ToggleDiagnostics(!current ?? false);

    return Task.CompletedTask;
  }
}
