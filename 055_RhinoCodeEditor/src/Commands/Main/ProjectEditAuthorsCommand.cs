/*
 * Edits the list of project authors in a MainAuthorsEditDialog by filling in the shared
 * authors-edit command's hooks. GetAuthorsEditorAspect supplies the aspect, and BeginDialog builds
 * the dialog on that aspect and binds it to the current theme. EndDialog detaches the data context
 * before the base cleanup runs.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands.Main;
using RhinoCodeEditor.Components;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor;
using RhinoCodeEditor.UI;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.projectEditAuthors", CommandExposure.Public)]
    public class ProjectEditAuthorsCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ProjectAuthorsEditCommand<
        TEditor,
        Window,
        IMainAuthorsEditor,
        MainAuthorsEditDialog>, IWindowCommand where TEditor : IMainEditor
    {
        public ProjectEditAuthorsCommand()
        {
            Title = Localization.LocalizeString("Edit Project Author(s)", 1152);
            Description = Localization.LocalizeString("Edit list of known project author(s)", 1153);
        }

        protected override IMainAuthorsEditor GetAuthorsEditorAspect(TEditor editor)
        {
            // The authors editor is reached through the publisher's identity and then cast; the
            // cast throws InvalidCastException if it is not an IMainAuthorsEditor.
            return (IMainAuthorsEditor)editor.Publisher.Identity.Authors.Editor;
        }

        protected override MainAuthorsEditDialog BeginDialog(Window window, IMainAuthorsEditor aspect)
        {
            var dialog = new MainAuthorsEditDialog(window, aspect);

            // A one-way binding makes the dialog follow theme changes from the registry without
            // writing anything back.
            dialog.ThemeBinding.Bind(ThemeRegistry.Service, (ThemeRegistry s) => s.CurrentTheme, DualBindingMode.OneWay);

            return dialog;
        }

        protected override void EndDialog(MainAuthorsEditDialog dialog)
        {
            dialog.DataContext = null;

            base.EndDialog(dialog);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Editing Authors", 1154);
        }
    }
}
