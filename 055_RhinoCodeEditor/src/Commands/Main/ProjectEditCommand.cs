/*
 * Edits the current project's properties in a MainProjectEditDialog driven by the editor's
 * publisher aspect. The shared edit command asks this class for the publisher, for sub-commands
 * (author group toggle, id reset, id paste, id copy and authors edit) and for the discard prompt
 * text. BeginDialog builds the themed dialog with a dismiss command tied to the publisher's
 * messages, and EndDialog disposes that command.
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
    [CommandIdentity("editor.projectEdit", CommandExposure.Public)]
    public class ProjectEditCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ProjectEditCommand<
        TEditor,
        Window,
        IMainPublisher,
        MainProjectEditDialog>, IWindowCommand where TEditor : IMainEditor
    {
        public ProjectEditCommand()
        {
            Title = Localization.LocalizeString("Edit Project Info", 1147);
            Description = Localization.LocalizeString("Edit current project properties e.g. name and version", 1148);
        }

        protected override IMainPublisher GetPublisherAspect(TEditor editor)
        {
            return editor.Publisher;
        }

        /// <summary>
        /// Each factory returns a new command instance on every call.
        /// </summary>
        protected override IEditorToggleCommand CreateToggleAuthorGroupCommand(IMainPublisher a)
        {
            return new ProjectToggleAuthorsCommand<TEditor >();
        }

        protected override IEditorCommand CreateIdResetCommand(IMainPublisher a)
        {
            return new ProjectEditIdResetCommand<TEditor>();
        }

        protected override IEditorCommand CreateIdPasteCommand(IMainPublisher a)
        {
            return new ProjectEditIdPasteCommand<TEditor>();
        }

        protected override IEditorCommand CreateIdCopyCommand(IMainPublisher a)
        {
            return new ProjectEditIdCopyCommand<TEditor>();
        }

        protected override IEditorCommand CreateAuthorsEditCommand(IMainPublisher a)
        {
            return new ProjectEditAuthorsCommand<TEditor>();
        }

        /// <summary>
        /// Shown when the dialog is left while settings are modified; confirming discards all
        /// changes.
        /// </summary>
        protected override string GetSkipPromptMessage()
        {
            return Localization.LocalizeString("Project settings have been modified!. Are you sure you want to discard all changes?", 1149);
        }

        protected override string GetSkipPromptCaption()
        {
            return Localization.LocalizeString("Discard Changes?", 1150);
        }

        protected override MainProjectEditDialog BeginDialog(Window parent, IMainPublisher publisher)
        {
            // The dismiss command is built on the publisher's message list, so status bar messages
            // raised in the dialog can be dismissed.
            var dialog = new MainProjectEditDialog(parent, publisher)
            {
                DismissCommand = new StatusBarDismissCommand(publisher.Messages)
            };

            // A one-way binding keeps the dialog on the registry's current theme.
            dialog.ThemeBinding.Bind(ThemeRegistry.Service, (ThemeRegistry s) => s.CurrentTheme, DualBindingMode.OneWay);

            return dialog;
        }

        protected override void EndDialog(MainProjectEditDialog dialog)
        {
            // The null-conditional call copes with a dialog whose command was already cleared, and
            // setting the property to null afterwards stops later use of the disposed command.
            dialog.DismissCommand?.Dispose();
            dialog.DismissCommand = null;
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Editing Project", 1151);
        }
    }
}
