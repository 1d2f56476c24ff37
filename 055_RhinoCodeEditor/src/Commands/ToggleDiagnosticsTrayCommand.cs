/*
 * Toggles the problems console tray with a fixed shortcut. It adds one condition to the base
 * command's enabling rule: the current code must be able to run. That condition is re-evaluated
 * whenever the current code changes.
 */
using RhinoCodeEditor.Aspects;
using Eto.Forms;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.toggleDiagnosticsTray")]
public class ToggleDiagnosticsTrayCommand : ConsoleTrayToggleCommand<IEditor>, IKeyboardCommand
{
    /// <summary>
    /// Get-only, fixed as the UI.Extensions modifier combined with F2.
    /// </summary>
    public Keys Shortcut
    {
        get;
    } = UI.Extensions.Modifier | Eto.Forms.Keys.F2;

    public ToggleDiagnosticsTrayCommand() : base(ConsoleTray.Diagnostics)
    {
        Title = Localization.LocalizeString("Toggle Problems Tray", 140);
        Description = Localization.LocalizeString("Toggle problems tray", 141);
    }

    public override void Bind(IEditor editor)
    {
        base.Bind(editor);
        // Watches the Current code so the enabled state follows the switch to another script.
        Bind(OnModelChanged, editor.Codes, nameof(ICodesAspectEx.Current));
    }

    protected override void OnModelChanged()
    {
        base.OnModelChanged();
        // With no current code the null-conditional chain yields null, which ?? turns into false,
        // so the tray is disabled.
        CanExecute = CanExecute && (m_editor.Codes.Current?.Code.CanRun ?? false);
    }
}
