/*
 * Resets the latest IronPython 2 runtime and reports the result to the user. The command stays
 * enabled only when a language passes the IronPython 2 spec filter, rechecked when the current
 * state or language readiness changes.
 */
using System.Linq;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Executing;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.resetIronPythonRuntime", Keys.None, inEditor: true)]
internal sealed class ResetIronPythonRuntimeCommand : WithLanguageRuntimeCommand
{
    public override StateScope StateScope { get; protected set; }
        = StateScope.CurrentStateChange
        | StateScope.LanguagesReadyChanged;

    public ResetIronPythonRuntimeCommand()
    {
        Title = Localization.LocalizeString("Reset IronPython Runtime", 534);
        Description = Localization.LocalizeString("Resets IronPython 2 runtime deployed under .rhinocode directory. This purges all installed python modules and creates a fresh runtime deployment. Requires restarting Rhino", 577);
    }

    public override Task ExecuteWith(RCE rce)
    {
        Rhino.Runtime.Code.Languages.ILanguage? language = RhinoCode.Languages.QueryLatest(Rhino.Runtime.Code.Languages.LanguageSpec.IronPython2);
        // If QueryLatest finds no IronPython 2 language, execution ends silently with a completed
        // task.
        if (language is not null)
        {
            try
            {
                // Logging and the restart prompt run only after Reset returns without throwing.
                language.Runtime.Reset();
                RhinoCode.Logger.Info($"Successfully reset {language} runtime");
                rce.PromptWarningMessage($"{Localization.LocalizeString("Successfully Reset Python 2. Restart Rhino!", 583)}");
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error resetting {language} runtime | {ex}");
                rce.NotifyError($"{Localization.LocalizeString("Error Resetting Python 2", 584)}");
            }
        }

        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);
        // Enabled is combined with the base result, so the base command can still disable this
        // command even when IronPython 2 is present.
        Enabled &= RhinoCode.Languages.WherePasses(Rhino.Runtime.Code.Languages.LanguageSpec.IronPython2).Any();
    }
}
