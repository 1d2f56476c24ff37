/*
 * Adapts the library undo command to editor-level actions, such as the explorer directory change
 * named in its description. It supplies localized generic and per-action titles and descriptions
 * and the failure message.
 */
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
    [CommandIdentity("editor.undoLastAction", CommandExposure.Public)]
    public class UndoLastActionCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.UndoLastActionCommand<TEditor>
        where TEditor : IEditor
    {
        public UndoLastActionCommand()
        {
            // A fixed title is set here, whereas GetTitle() would format m_editor.Title into it.
            Title = Rhino.UI.Localization.LocalizeString("Undo (Editor)", 668);
            Description = GetDescription();
        }

        protected override string GetTitle() => string.Format(Rhino.UI.Localization.LocalizeString("Undo ({0})", 669), m_editor.Title);

        protected override string GetDescription() => Rhino.UI.Localization.LocalizeString("Undo last action (editor actions e.g. changing explorer directory)", 670);

        /// <summary>
        /// For an action titled Move, the English title reads Undo Move. The action-specific
        /// description below does not use the action.
        /// </summary>
        protected override string GetTitle(Rhino.Runtime.Code.Editor.Commands.ActionIdentity action) => string.Format(Rhino.UI.Localization.LocalizeString("Undo {0}", 671), action.Title);

        protected override string GetDescription(Rhino.Runtime.Code.Editor.Commands.ActionIdentity action) => Rhino.UI.Localization.LocalizeString("Undo last editor action", 672);

        protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Undoing Action", 673);
    }
}
