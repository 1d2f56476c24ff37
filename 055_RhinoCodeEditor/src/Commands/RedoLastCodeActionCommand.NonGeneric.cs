/*
 * Provides the labels for the per-script redo command and a shortcut that exists only while redo
 * is possible. The labels name both the action and the script it applies to. After each model
 * change, Shortcut becomes the modifier plus Shift plus Z when CanExecute is true and None
 * otherwise. The property raises a change notification only when the value actually changes.
 */
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using Rhino.Runtime.Code;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.redoLastCodeAction")]
public class RedoLastCodeActionCommand : Rhino.Runtime.Code.Editor.Commands.RedoLastCodeActionCommand<IEditor>,
                                         IKeyboardCommand
{
    /// <summary>
    /// Backing field for Shortcut; its value stays at Keys.None until the first model change.
    /// </summary>
    protected Eto.Forms.Keys m_shortcut;
    public Eto.Forms.Keys Shortcut
    {
        get => m_shortcut;
        set
        {
            // The equality check prevents a notification when the shortcut is re-set to its
            // current value, so listeners react only to real changes.
            if (m_shortcut != value)
            {
                m_shortcut = value;
                OnPropertyChanged();
            }
        }
    }

    public RedoLastCodeActionCommand()
    {
        Title = GetTitle();
        Description = GetDescription();
    }

    /// <summary>
    /// Runs base.OnModelChanged first so that CanExecute already reflects the new model before the
    /// shortcut is derived from it.
    /// </summary>
    protected override void OnModelChanged()
    {
        base.OnModelChanged();
        // Clears the shortcut when redo is unavailable, so the key combination only stays assigned
        // while there is something to redo.
        Shortcut = CanExecute ? UI.Extensions.Modifier | Eto.Forms.Keys.Shift | Eto.Forms.Keys.Z : Eto.Forms.Keys.None;
    }

    protected override string GetTitle()
    {
        return Localization.LocalizeString("Redo", 655);
    }

    protected override string GetDescription()
    {
        return Localization.LocalizeString("Redo last action", 656);
    }

    /// <summary>
    /// Fills in the action title, then the script title; for example, action "Typing" in script
    /// "main" gives "Redo Typing (main)".
    /// </summary>
    protected override string GetTitle(ActionIdentity action, Code code)
    {
        return string.Format(Localization.LocalizeString("Redo {0} ({1})", 665), action.Title, code.Title);
    }

    /// <summary>
    /// Names only the script; the action parameter is not used in the text.
    /// </summary>
    protected override string GetDescription(ActionIdentity action, Code code)
    {
        return string.Format(Localization.LocalizeString("Redo last action for script ({0})", 666), code.Title);
    }

    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString("Error Redoing Action", 667);
    }
}
