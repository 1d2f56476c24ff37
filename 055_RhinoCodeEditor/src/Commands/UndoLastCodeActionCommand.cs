/*
 * Adapts the library undo command to per-script actions with a Modifier+Z shortcut, the
 * counterpart of the redo command's Modifier+Shift+Z. Its localized titles and descriptions can
 * name the action and the script.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands
{
    [CommandIdentity("editor.undoLastCodeAction", CommandExposure.Public)]
    public class UndoLastCodeActionCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.UndoLastCodeActionCommand<TEditor>
        where TEditor : IEditor
    {
        public Keys Shortcut { get; }

        public UndoLastCodeActionCommand()
        {
            // Modifier comes from UI.Extensions, so this key matches the other editor shortcuts
            // built the same way.
            Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.Z;
            Title = GetTitle();
            Description = GetDescription();
            Keys = new ShortKeys(Shortcut, true);
        }

        protected override string GetTitle() => Localization.LocalizeString("Undo", 646);

        protected override string GetDescription() => Localization.LocalizeString("Undo last action", 647);

        /// <summary>
        /// An action Delete on a script main.cs gives the English title Undo Delete (main.cs). The
        /// description below uses only the script's title.
        /// </summary>
        protected override string GetTitle(Rhino.Runtime.Code.Editor.Commands.ActionIdentity action, Code code) => string.Format(Localization.LocalizeString("Undo {0} ({1})", 648), action.Title, code.Title);

        protected override string GetDescription(Rhino.Runtime.Code.Editor.Commands.ActionIdentity action, Code code) => string.Format(Localization.LocalizeString("Undo last action for script ({0})", 653), code.Title);

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Undoing Action", 654);
    }
}
