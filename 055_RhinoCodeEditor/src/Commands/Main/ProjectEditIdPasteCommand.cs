/*
 * Adapts the shared project-id paste command to an Eto Window host, supplying the clipboard read
 * and the localized strings it shows. The prompt message and caption together form a confirmation
 * question warning that replacing a package id is usually unwise; how the answer is acted on is
 * left to the base command.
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
    [CommandIdentity("editor.pasteProjectId", CommandExposure.Public)]
    public class ProjectEditIdPasteCommand<TEditor> : ProjectEditIdPasteCommand<TEditor, Window>, IWindowCommand
      where TEditor : IMainEditor
    {
        public ProjectEditIdPasteCommand()
        {
            Title = Localization.LocalizeString("Overwrite Package Id", 1373);
            Description = Localization.LocalizeString("Overwrite package/project unique id, by pasting id from clipboard", 1374);
        }

        /// <summary>
        /// Reads through the same UI extension helper class the copy command writes with, so a
        /// copied id can be pasted back.
        /// </summary>
        protected override string GetClipboardText() => RhinoCodeEditor.UI.Extensions.GetClipboardText();

        protected override string GetPromptMessage() => Localization.LocalizeString("Changing package unique id is usually a bad idea. Are you sure you want to overwrite id from clipboard?", 1375);

        protected override string GetPromptCaption() => Localization.LocalizeString("Overwrite Package Id?", 1376);

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Pasting Id", 1377);
    }
}
