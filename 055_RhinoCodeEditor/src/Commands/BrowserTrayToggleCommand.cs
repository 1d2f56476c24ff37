/*
 * Toggles whether the editor's browser panel shows a given tray. Turning on makes the tray current
 * and visible. Turning off only flips visibility, and only when this tray is current. Mode follows
 * the editor's CurrentBrowser and is re-read whenever that property changes after Bind.
 */
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

public abstract class BrowserTrayToggleCommand<TEditor> : EditorToggleCommand<TEditor>
    where TEditor : IEditor
{
    protected readonly BrowserTray m_tray;

    public BrowserTrayToggleCommand(BrowserTray tray)
        : base(false)
    {
        m_tray = tray;
    }

    public override void Bind(TEditor editor)
    {
        base.Bind(editor);
        // Re-evaluates Mode whenever the editor's CurrentBrowser changes, so the toggle state
        // tracks a switch made from anywhere.
        Bind(OnModelChanged, editor, nameof(editor.CurrentBrowser));
    }

    public override Task Switch(bool mode, CancellationToken token)
    {
        if (mode)
        {
            m_editor.CurrentBrowser = m_tray;
            m_editor.ShowBrowser = true;
        }
        else if (m_editor.CurrentBrowser == m_tray)
        {
            m_editor.ShowBrowser = !m_editor.ShowBrowser;
        }
        return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
        var tray = m_editor.CurrentBrowser;
        Mode = tray == m_tray;
        CanExecute = true;
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Tray", 696);
}
