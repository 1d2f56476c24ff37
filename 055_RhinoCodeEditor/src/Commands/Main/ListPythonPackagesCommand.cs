/*
 * Adapts the generic package-listing command to Python 3. The base command drives the flow and
 * calls this class to create the environments view model and to open and close the dialog that
 * shows it. The dialog follows the editor theme through a binding.
 */
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main;

[CommandIdentity("editor.listInstalledPythonPackages", CommandExposure.Public)]
public class ListPythonPackagesCommand<TEditor> : ListEnvironPackagesCommand<TEditor, Window, EnvironsVM, EditorEnvironsDialog>, IWindowCommand where TEditor : IMainEditor
{
    protected string m_header;

    public ListPythonPackagesCommand() : base(LanguageSpec.Python3)
    {
        Title = Localization.LocalizeString("List Python Packages", 955);
        Description = Localization.LocalizeString("List installed python packages", 956);
    }

    protected override EnvironsVM CreatePackageEnvironsAspect(LanguageSpec spec) => new EnvironsVM(m_header);

    /// <summary>
    /// Binds the dialog's theme to the registry's current theme, so the dialog follows theme
    /// changes while it is open.
    /// </summary>
    protected override EditorEnvironsDialog BeginDialog(Window parent, EnvironsVM aspect)
    {
        var dialog = new EditorEnvironsDialog(parent, aspect);
        dialog.ThemeBinding.Bind<ThemeRegistry>(ThemeRegistry.Service, s => s.CurrentTheme);
        return dialog;
    }

    protected override void EndDialog(EditorEnvironsDialog dialog)
    {
        // Clears the data context before the base teardown, so the closed dialog no longer holds
        // the view model.
        dialog.DataContext = null;
        base.EndDialog(dialog);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Listing Python Packages", 957);
}
