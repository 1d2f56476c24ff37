/*
 * Adds a new folder beneath a selected library path in the editor. The shared site-make command
 * receives the editor, the site aspect and the target path. This subclass turns the aspect and
 * path into a SiteMakePath model and shows it in an EditorNewFolderDialog parented to the host
 * Window, themed from the theme registry.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using Rhino.UI;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.addFolder", CommandExposure.Public)]
    public class SiteMakePathCommand<TEditor, TAspect> : SiteMakeCommand<TEditor, Window, TAspect, IEditorMakePath, EditorNewFolderDialog>, IWindowCommand
      where TEditor : RhinoCodeEditor.Aspects.IEditor
      where TAspect : ISiteAspect
    {
        public SiteMakePathCommand(TEditor editor, TAspect aspect, ILibraryPath path) : base(editor, aspect, path)
        {
            Title = Localization.LocalizeString("Add Path", 554);
            Description = Localization.LocalizeString("Add new path to selected directory", 555);
        }

        /// <summary>
        /// Wraps the site aspect and parent path into the model the dialog edits; a new one is
        /// created on every call, so no state carries over between dialogs.
        /// </summary>
        protected override IEditorMakePath CreateMakeAspect(TAspect aspect, ILibraryPath path) => new SiteMakePath(aspect, path);

        protected override EditorNewFolderDialog BeginDialog(Window parent, IEditorMakePath aspect)
        {
            var dialog = new EditorNewFolderDialog(parent, aspect);
            // The one-way binding makes the dialog follow the registry's current theme, including
            // theme changes made while the dialog is open.
            dialog.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme, DualBindingMode.OneWay);
            return dialog;
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Adding New Folder", 556);
    }
}
