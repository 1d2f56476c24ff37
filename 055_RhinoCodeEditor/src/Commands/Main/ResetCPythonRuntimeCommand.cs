/*
 * Configures the shared runtime-reset command for the Python 3 language spec. It supplies only the
 * localized title, description, success text and error text; the reset itself comes from the base
 * class.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main;

[CommandIdentity("editor.resetCPythonRuntime", CommandExposure.Public)]
public class ResetCPythonRuntimeCommand<TEditor> : ResetRuntimeCommand<TEditor> where TEditor : IMainEditor
{
    /// <summary>
    /// The language spec passed to the base selects which runtime is reset.
    /// </summary>
    public ResetCPythonRuntimeCommand() : base(LanguageSpec.Python3)
    {
        Title = Localization.LocalizeString("Reset Python 3 (CPython) Runtime", 946);
        Description = Localization.LocalizeString("Resets Python 3 runtime deployed under .rhinocode directory. This purges all installed python modules and creates a fresh runtime deployment. Requires restarting Rhino", 947);
    }

    protected override string GetSuccessWarningMessage() => Localization.LocalizeString("Successfully Reset Runtime", 948);

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Resetting Runtime", 949);
}
