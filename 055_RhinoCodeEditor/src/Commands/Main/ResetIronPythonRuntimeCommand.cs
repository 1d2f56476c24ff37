/*
 * Configures the shared runtime-reset command for the Python 2 (IronPython) language spec. Only
 * these texts and the spec differ from the Python 3 reset command.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main;

[CommandIdentity("editor.resetIronPythonEngine", CommandExposure.Public)]
public class ResetIronPythonRuntimeCommand<TEditor> : ResetRuntimeCommand<TEditor> where TEditor : IMainEditor
{
    /// <summary>
    /// The Python2 spec selects the IronPython deployment instead of the CPython one.
    /// </summary>
    public ResetIronPythonRuntimeCommand() : base(LanguageSpec.Python2)
    {
        Title = Localization.LocalizeString("Reset IronPython Runtime", 950);
        Description = Localization.LocalizeString("Resets IronPython 2 runtime deployed under .rhinocode directory. This purges all installed python modules and creates a fresh runtime deployment. Requires restarting Rhino", 951);
    }

    protected override string GetSuccessWarningMessage() => Localization.LocalizeString("Successfully Reset Runtime", 952);

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Resetting Runtime", 953);
}
