/*
 * Resets the newest Python 3 runtime through its language object and tells the user the outcome.
 * The command is enabled only while some language matches the Python 3 spec, rechecked on
 * current-state and language-readiness changes.
 */
using System.Linq;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Executing;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.resetCPythonRuntime", Keys.None, inEditor: true)]
internal sealed class ResetCPythonRuntimeCommand : WithLanguageRuntimeCommand
{
    public override StateScope StateScope { get; protected set; }
        = StateScope.CurrentStateChange
        | StateScope.LanguagesReadyChanged;

    public ResetCPythonRuntimeCommand()
    {
        Title = Localization.LocalizeString("Reset Python 3 (CPython) Runtime", 536);
        Description = Localization.LocalizeString("Resets Python 3 runtime deployed under .rhinocode directory. This purges all installed python modules and creates a fresh runtime deployment. Requires restarting Rhino", 535);
    }

    public override Task ExecuteWith(RCE rce)
    {
        Rhino.Runtime.Code.Languages.ILanguage? language = RhinoCode.Languages.QueryLatest(Rhino.Runtime.Code.Languages.LanguageSpec.Python3);
        // When no Python 3 language is found, the command does nothing and shows no message.
        if (language is not null)
        {
            try
            {
                language.Runtime.Reset();
                RhinoCode.Logger.Info($"Successfully reset {language} runtime");
                // Success is reported through a warning prompt whose text asks the user to restart
                // Rhino.
                rce.PromptWarningMessage($"{Localization.LocalizeString("Successfully Reset Python 3. Restart Rhino!", 537)}");
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error resetting {language} runtime | {ex}");
                rce.NotifyError($"{Localization.LocalizeString("Error Resetting Python 3", 578)}");
            }
        }

        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);
        Enabled &= RhinoCode.Languages.WherePasses(Rhino.Runtime.Code.Languages.LanguageSpec.Python3).Any();
    }
}
