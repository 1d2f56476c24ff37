/*
 * Shows or hides the editor's console tray. Switch writes the editor's ShowConsole property.
 * OnModelChanged mirrors ShowConsole into Mode and recomputes whether toggling is allowed. It runs
 * on changes to ShowConsole and to the code and help-card state it depends on.
 */
using System.Threading.Tasks;
using RhinoCodeEditor.Aspects;
using Eto.Forms;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.toggleConsole")]
public class ToggleConsoleCommand : EditorToggleCommand<IEditor>
{
    public ToggleConsoleCommand() : base(true)
    {
        Title = Localization.LocalizeString("Toggle Console", 134);
        Description = Localization.LocalizeString("Toggle console tray", 126);
    }

    /// <summary>
    /// Subscribes to all four inputs of OnModelChanged, so Mode and CanExecute are recomputed
    /// whenever any one of them changes.
    /// </summary>
    public override void Bind(IEditor editor)
    {
        base.Bind(editor);
        Bind(OnModelChanged, editor, nameof(IEditor.ShowConsole));
        Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
        Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasPreview));
        Bind(OnModelChanged, editor.HelpCard, nameof(IHelpCardAspect.HasCard));
    }

    public override Task Switch(bool mode)
    {
        m_editor.ShowConsole = mode;
        return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
        Mode = m_editor.ShowConsole;
        // Requires open codes, and if a preview is showing, also a help card. For example, with
        // codes open, a preview showing and no card, the result is false; with no preview showing,
        // it is true whatever the card state.
        CanExecute = m_editor.Codes.HasCodes && (!m_editor.Codes.HasPreview || m_editor.HelpCard.HasCard);
    }

    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString("Error Toggling Browser", 682);
    }
}
