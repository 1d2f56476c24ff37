/*
 * Adapts the library redo command to per-script actions and gives it a Modifier+Shift+Z shortcut.
 * The overloads taking an ActionIdentity and a Code name both the action and the script in the
 * title.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands
{
    [CommandIdentity("editor.redoLastCodeAction", CommandExposure.Public)]
    public class RedoLastCodeActionCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.RedoLastCodeActionCommand<TEditor>
        where TEditor : IEditor
    {
        public Keys Shortcut { get; }

        public RedoLastCodeActionCommand()
        {
            Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.Shift | Eto.Forms.Keys.Z;
            // GetTitle() and GetDescription() here read no editor state, so the constructor can
            // call them to set the initial text.
            Title = GetTitle();
            Description = GetDescription();
            Keys = new ShortKeys(Shortcut, true);
        }

        protected override string GetTitle() => Rhino.UI.Localization.LocalizeString("Redo", 655);

        protected override string GetDescription() => Rhino.UI.Localization.LocalizeString("Redo last action", 656);

        /// <summary>
        /// For an action Typing on a script test.py, the English title is Redo Typing (test.py).
        /// </summary>
        protected override string GetTitle(Rhino.Runtime.Code.Editor.Commands.ActionIdentity action, Code code) => string.Format(Rhino.UI.Localization.LocalizeString("Redo {0} ({1})", 665), action.Title, code.Title);

        protected override string GetDescription(Rhino.Runtime.Code.Editor.Commands.ActionIdentity action, Code code) => string.Format(Rhino.UI.Localization.LocalizeString("Redo last action for script ({0})", 666), code.Title);

        protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Redoing Action", 667);
    }
}
