/*
 * Toggles the terminal console tray with a fixed shortcut. Its enabling rule matches the problems
 * tray: the base command must allow the toggle and the current code must be able to run. The rule
 * is re-checked whenever the current code changes.
 */
using RhinoCodeEditor.Aspects;
using Eto.Forms;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.toggleTerminalTray")]
public class ToggleTerminalTrayCommand : ConsoleTrayToggleCommand<IEditor>, IKeyboardCommand
{
    /// <summary>
    /// Get-only, fixed as the UI.Extensions modifier combined with the grave-accent key.
    /// </summary>
    public Keys Shortcut
    {
        get;
    } = UI.Extensions.Modifier | Eto.Forms.Keys.Grave;

    public ToggleTerminalTrayCommand() : base(ConsoleTray.Terminal)
    {
        Title = Localization.LocalizeString("Toggle Terminal Tray", 142);
        Description = Localization.LocalizeString("Toggle terminal tray", 143);
    }

    public override void Bind(IEditor editor)
    {
        base.Bind(editor);
        Bind(OnModelChanged, editor.Codes, nameof(ICodesAspectEx.Current));
    }

    protected override void OnModelChanged()
    {
        base.OnModelChanged();
        // If no code is current, the chain evaluates to null and ?? turns it into false, which
        // disables the command.
        CanExecute = CanExecute && (m_editor.Codes.Current?.Code.CanRun ?? false);
    }
}
