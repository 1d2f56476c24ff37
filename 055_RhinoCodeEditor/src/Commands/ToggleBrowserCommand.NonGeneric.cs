/*
 * Shows or hides the editor's browser side panel and keeps the command's Mode in step with the
 * editor's ShowBrowser property. Switch writes ShowBrowser. Bind makes OnModelChanged run whenever
 * ShowBrowser changes, and that handler copies the value back into Mode. The command stays enabled
 * the whole time.
 */
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.UI;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.toggleBrowser")]
public class ToggleBrowserCommand : EditorToggleCommand<IEditor>, IKeyboardCommand
{
    /// <summary>
    /// Get-only, fixed as the UI.Extensions modifier combined with B.
    /// </summary>
    public Keys Shortcut
    {
        get;
    } = UI.Extensions.Modifier | Keys.B;

    public ToggleBrowserCommand() : base(true)
    {
        Title = Localization.LocalizeString("Toggle Browser", 120);
        Description = Localization.LocalizeString("Toggle browser side panel", 121);
    }

    /// <summary>
    /// Calls base.Bind first, then subscribes to ShowBrowser changes; the subscription is what
    /// keeps Mode updated after Switch or any other change to ShowBrowser.
    /// </summary>
    public override void Bind(IEditor editor)
    {
        base.Bind(editor);
        Bind(OnModelChanged, editor, nameof(IEditor.ShowBrowser));
    }

    /// <summary>
    /// Completes synchronously; Mode is updated by the ShowBrowser change notification rather than
    /// here.
    /// </summary>
    public override Task Switch(bool mode)
    {
        m_editor.ShowBrowser = mode;
        return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
        Mode = m_editor.ShowBrowser;
        // Set unconditionally, so the browser can be toggled whatever else the editor shows.
        CanExecute = true;
    }

    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString("Error Toggling Browser", 680);
    }
}
