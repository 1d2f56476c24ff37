/*
 * Adapts the shared project-id reset command to an Eto Window host by giving it a localized title,
 * description, confirmation prompt and error text. Unlike the copy and paste variants it overrides
 * no clipboard member; its description says the id is reset to a new one.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor;
using RhinoCodeEditor.Aspects;
using Rhino.UI;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.resetProjectId", CommandExposure.Public)]
    public class ProjectEditIdResetCommand<TEditor> : ProjectEditIdResetCommand<TEditor, Window>, IWindowCommand
      where TEditor : IMainEditor
    {
        public ProjectEditIdResetCommand()
        {
            Title = Localization.LocalizeString("Reset Package Id", 1368);
            Description = Localization.LocalizeString("Reset package/project unique id to a new one", 1369);
        }

        /// <summary>
        /// Both prompt strings warn before the id changes; keep their wording in step with the
        /// paste command's matching prompt.
        /// </summary>
        protected override string GetPromptMessage() => Localization.LocalizeString("Changing package unique id is usually a bad idea. Are you sure you want to reset to a new id?", 1370);

        protected override string GetPromptCaption() => Localization.LocalizeString("Reset Package Id?", 1371);

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Resetting Id", 1372);
    }
}
