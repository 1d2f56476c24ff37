/*
 * Adapts the shared project-id copy command to an Eto Window host. It fills in the localized
 * title, description and messages, and sends the clipboard write through the editor's UI extension
 * helper.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Rhino.UI;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.copyProjectId", CommandExposure.Public)]
    public class ProjectEditIdCopyCommand<TEditor> : ProjectEditIdCopyCommand<TEditor, Window>, IWindowCommand
      where TEditor : IMainEditor
    {
        public ProjectEditIdCopyCommand()
        {
            Title = Localization.LocalizeString("Copy Package Id", 1378);
            Description = Localization.LocalizeString("Copy package/project unique id to clipboard", 1379);
        }

        /// <summary>
        /// Only the clipboard write is supplied here; the text passed in comes from the base
        /// command, so changing this alters where the id goes, not which id is copied.
        /// </summary>
        protected override void CopyToClipboard(string text) => RhinoCodeEditor.UI.Extensions.SetClipboardText(text);

        protected override string GetCopiedMessage() => Localization.LocalizeString("Id Copied To Clipboard", 1380);

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Copying Project Id", 1381);
    }
}
