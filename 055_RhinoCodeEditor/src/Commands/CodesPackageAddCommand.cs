/*
 * Opens a modal dialog for installing a third-party package into a script. The base receives null
 * in its constructor. OpenDialog builds a view model from the bound editor's Host and the target
 * code, then shows a themed dialog owned by the given window and blocks until the dialog closes.
 */
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.addPackage")]
public class CodesPackageAddCommand : PackageAddCommand<IEditor, Window>, IWindowCommand
{
    public CodesPackageAddCommand() : base(null)
    {
        Title = Localization.LocalizeString("Install Package", 618);
        Description = Localization.LocalizeString("Install a third-party package for this script", 621);
    }

    /// <summary>
    /// Needs m_editor to be bound, since the view model is built from m_editor.Host.
    /// </summary>
    protected override void OpenDialog(Window owner, Code code)
    {
        // Both objects are declared with using, so they are disposed in reverse order once
        // ShowModal returns: the dialog first, then the view model.
        using var model = new PackageAddDialogVM(m_editor.Host, code);
        using var dlg = new EditorPackageAddDialog(owner, model);
        // Binds the dialog's theme to the service's CurrentTheme before it is shown, so it opens
        // in the current theme.
        dlg.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme);
        
        dlg.ShowModal();
    }

    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString("Error Opening Add Package Dialog", 633);
    }
}
