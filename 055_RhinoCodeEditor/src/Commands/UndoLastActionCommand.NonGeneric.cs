/*
 * Provides the labels for the editor-wide undo command. There are two title and description
 * overloads: one without an action, with the title naming the editor, and one that names a given
 * ActionIdentity. The error message is localized. The constructor sets a plain "Undo" title
 * instead of calling GetTitle.
 */
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.undoLastAction")]
public class UndoLastActionCommand : Rhino.Runtime.Code.Editor.Commands.UndoLastActionCommand<IEditor>
{
    public UndoLastActionCommand()
    {
        Title = Localization.LocalizeString("Undo", 668);
        Description = GetDescription();
    }

    /// <summary>
    /// Reads m_editor.Title, so it needs a bound editor. The constructor avoids it and calls only
    /// GetDescription, which does not read the editor.
    /// </summary>
    protected override string GetTitle()
    {
        return string.Format(Localization.LocalizeString("Undo ({0})", 669), m_editor.Title);
    }

    protected override string GetDescription()
    {
        return Localization.LocalizeString("Undo last action", 670);
    }

    /// <summary>
    /// Formats the action's Title into the template; for example, an action titled "Typing" gives
    /// "Undo Typing " with the template's trailing space kept.
    /// </summary>
    protected override string GetTitle(ActionIdentity action)
    {
        return string.Format(Localization.LocalizeString("Undo {0} ", 671), action.Title);
    }

    /// <summary>
    /// Ignores the action and always returns the same localized description.
    /// </summary>
    protected override string GetDescription(ActionIdentity action)
    {
        return Localization.LocalizeString("Undo last editor action", 672);
    }

    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString("Error Undoing Action", 673);
    }
}
