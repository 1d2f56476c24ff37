/*
 * Adapts the library redo command to editor-level actions, such as the explorer directory change
 * named in its description. It supplies localized titles and descriptions, both generic ones and
 * ones for a given ActionIdentity, plus the failure message.
 */
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
    [CommandIdentity("editor.redoLastAction", CommandExposure.Public)]
    public class RedoLastActionCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.RedoLastActionCommand<TEditor>
        where TEditor : IEditor
    {
        public RedoLastActionCommand()
        {
            // The constructor sets a fixed title instead of calling GetTitle(), which reads
            // m_editor.Title.
            Title = Rhino.UI.Localization.LocalizeString("Redo (Editor)", 674);
            Description = GetDescription();
        }

        protected override string GetTitle() => string.Format(Rhino.UI.Localization.LocalizeString("Redo ({0})", 675), m_editor.Title);

        protected override string GetDescription() => Rhino.UI.Localization.LocalizeString("Redo last action (editor actions e.g. changing explorer directory)", 676);

        /// <summary>
        /// With an action titled Rename, the English text becomes Redo Rename.
        /// </summary>
        protected override string GetTitle(Rhino.Runtime.Code.Editor.Commands.ActionIdentity action) => string.Format(Rhino.UI.Localization.LocalizeString("Redo {0}", 677), action.Title);

        protected override string GetDescription(Rhino.Runtime.Code.Editor.Commands.ActionIdentity action) => Rhino.UI.Localization.LocalizeString("Redo last editor action", 678);

        protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Redoing Action", 679);
    }
}
