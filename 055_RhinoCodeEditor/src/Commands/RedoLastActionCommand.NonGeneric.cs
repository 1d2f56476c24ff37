/*
 * Provides the labels for the editor-wide redo command. There are two title and description
 * overloads: one without an action, with the title naming the editor, and one that names a given
 * ActionIdentity. The error message is localized. The constructor sets a plain "Redo" title
 * instead of calling GetTitle.
 */
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.redoLastAction")]
public class RedoLastActionCommand : Rhino.Runtime.Code.Editor.Commands.RedoLastActionCommand<IEditor>
{
    public RedoLastActionCommand()
    {
        Title = Localization.LocalizeString("Redo", 674);
        Description = GetDescription();
    }

    /// <summary>
    /// Reads m_editor.Title, so it needs a bound editor. The constructor calls only GetDescription,
    /// which does not read it.
    /// </summary>
    protected override string GetTitle()
    {
        return string.Format(Localization.LocalizeString("Redo ({0})", 675), m_editor.Title);
    }

    protected override string GetDescription()
    {
        return Localization.LocalizeString("Redo last action", 676);
    }

    /// <summary>
    /// Formats the action's Title into the template; for example, an action titled "Typing" gives
    /// "Redo Typing".
    /// </summary>
    protected override string GetTitle(ActionIdentity action)
    {
        return string.Format(Localization.LocalizeString("Redo {0}", 677), action.Title);
    }

    /// <summary>
    /// Ignores the action and always returns the same localized description.
    /// </summary>
    protected override string GetDescription(ActionIdentity action)
    {
        return Localization.LocalizeString("Redo last editor action", 678);
    }

    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString("Error Redoing Action", 679);
    }
}
