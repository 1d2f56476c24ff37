/*
 * Provides the labels for the per-script undo command and a shortcut that exists only while undo
 * is possible. The labels name both the action and the script it applies to. After each model
 * change, Shortcut becomes the modifier plus Z when CanExecute is true and None otherwise. The
 * property raises a change notification only when the value actually changes.
 */
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using Rhino.Runtime.Code;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.undoLastCodeAction")]
public class UndoLastCodeActionCommand : Rhino.Runtime.Code.Editor.Commands.UndoLastCodeActionCommand<IEditor>,
                                         IKeyboardCommand
{
    /// <summary>
    /// Backing field for Shortcut; its value stays at Keys.None until the first model change
    /// assigns it.
    /// </summary>
    protected Eto.Forms.Keys m_shortcut;

    public Eto.Forms.Keys Shortcut
    {
        get => m_shortcut;
        set
        {
            // Skips the notification when the value is unchanged, so repeated model changes with
            // the same CanExecute do not re-announce the shortcut.
            if (m_shortcut != value)
            {
                m_shortcut = value;
                OnPropertyChanged();
            }
        }
    }

    public UndoLastCodeActionCommand()
    {
        Title = GetTitle();
        Description = GetDescription();
    }

    /// <summary>
    /// Runs base.OnModelChanged first so that CanExecute is up to date before the shortcut is
    /// derived from it.
    /// </summary>
    protected override void OnModelChanged()
    {
        base.OnModelChanged();
        // The modifier plus Z is assigned only while undo is possible. Together with the redo
        // command's modifier plus Shift plus Z, this keeps the two key combinations distinct.
        Shortcut = CanExecute ? UI.Extensions.Modifier | Eto.Forms.Keys.Z : Eto.Forms.Keys.None;
    }

    protected override string GetTitle()
    {
        return Localization.LocalizeString("Undo", 646);
    }

    protected override string GetDescription()
    {
        return Localization.LocalizeString("Undo last action", 647);
    }

    /// <summary>
    /// Fills in the action title, then the script title; for example, action "Typing" in script
    /// "main" gives "Undo Typing (main)".
    /// </summary>
    protected override string GetTitle(ActionIdentity action, Code code)
    {
        return string.Format(Localization.LocalizeString("Undo {0} ({1})", 648), action.Title, code.Title);
    }

    /// <summary>
    /// Names only the script; the action parameter does not appear in the text.
    /// </summary>
    protected override string GetDescription(ActionIdentity action, Code code)
    {
        return string.Format(Localization.LocalizeString("Undo last action for script ({0})", 653), code.Title);
    }

    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString("Error Undoing Action", 654);
    }
}
