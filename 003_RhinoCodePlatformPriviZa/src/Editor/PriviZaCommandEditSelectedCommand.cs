/*
 * Provides a hidden editor command for editing one selected project code item. Its overrides
 * supply a PriviZa view model wrapping the code, a dialog built around that model, and localized
 * title, description and error text.
 */
using System.Linq.Expressions;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Projects;

namespace RhinoCodePlatform.PriviZa.Editor
{
    /// <summary>
    /// Rhino Command edit command.
    /// </summary>
    [CommandIdentity("editor.projectEditSelected", CommandExposure.Hidden)]
    public class PriviZaCommandEditSelectedCommand : ProjectModifyOneCommand<IMainEditor, Window, ProjectCodeEditVM, PriviZaCommandEditDialog>, IWindowCommand
    {
        public PriviZaCommandEditSelectedCommand()
        {
            Title = Rhino.UI.Localization.LocalizeString("Edit", 36);
            Description = Rhino.UI.Localization.LocalizeString("Edit project item", 37);
        }

        protected override ProjectCodeEditVM GetCodeEditAspect(IMainEditor editor, ProjectCode code)
        {
            // The PriviZa view model is returned under its base type, so the dialog receives it as
            // a plain ProjectCodeEditVM.
            return new PriviZaCommandEditVM(code);
        }

        protected override PriviZaCommandEditDialog BeginDialog(Window parent, ProjectCodeEditVM vm)
        {
            var dialog = new PriviZaCommandEditDialog(parent, vm);
            // The dialog's theme is bound to the registry service's CurrentTheme instead of being
            // set once.
            dialog.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme);
            return dialog;
        }

        protected override string GetErrorMessage()
        {
            return Rhino.UI.Localization.LocalizeString("Error Editing Project Script", 38);
        }
    }

}
