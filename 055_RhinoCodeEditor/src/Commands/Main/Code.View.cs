/*
 * Defines a command that opens the language options dialog for the current script's language. The
 * command is enabled only while the editor has open codes. On execution it shows a modal dialog
 * bound to the editor options. Inspect and dismiss commands over the options' message store are
 * attached for the dialog's lifetime. After the dialog closes, these are disposed and detached
 * before the dialog itself is disposed.
 */
using Eto.Forms;
using Rhino.UI;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>Represents a command to open language options.</summary>
[CommandIdentity("editor.languageOptions")]
public class CodeLanguageOptionsCommand< TEditor > : EditorCommand< TEditor, Window >
    where TEditor : IMainEditor
{
    /// <summary>Gets the keyboard shortcut required to execute the command.</summary>
    public Keys Shortcut { get; }

    /// <summary>Initializes a new instance of the <see cref="CodeLanguageOptionsCommand"/> class.</summary>
    public CodeLanguageOptionsCommand()
    {
        // The shortcut combines the platform modifier from UI.Extensions with Alt+X. It is kept in
        // Shortcut and also wrapped in ShortKeys for the command's Keys.
        Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.Alt | Eto.Forms.Keys.X;

        Title = Localization.LocalizeString( "Language Options", 1108 );

        Description = Localization.LocalizeString( "Open language options dialog",
            1109 );

        Keys = new ShortKeys( Shortcut );
    }

    /// <inheritdoc />
    public override void Bind( TEditor editor )
    {
        base.Bind( editor );
        // CanExecute is recomputed each time Codes.HasCodes changes, so the command enables and
        // disables itself as scripts open and close.
        Bind( OnModelChanged, editor.Codes, nameof(editor.Codes.HasCodes) );
    }

    /// <inheritdoc />
    public override Task Execute( Window parent, CancellationToken _ )
    {
        // With no current code, nothing is shown and a completed task is returned.
        if (m_editor.Codes.TryGetCurrent( out Rhino.Runtime.Code.Code code ))
        {
            // The using declaration disposes the dialog when the if block ends, after the cleanup
            // below has run.
            using var dialog = new MainLanguageOptionsDialog( parent, code.Language.Id );
            dialog.DataContext = m_editor.Options;

            dialog.ThemeBinding.Bind( ThemeRegistry.Service,_ => _.CurrentTheme );
            dialog.InspectCommand = new StatusBarInspectLogsCommand( m_editor.Options.Messages );
            dialog.DismissCommand = new StatusBarDismissCommand( m_editor.Options.Messages );

            // ShowModal blocks until the user closes the dialog, so the cleanup after it runs only
            // once the dialog is gone.
            dialog.ShowModal();

            // The two commands built above are disposed here and then detached, together with the
            // options DataContext, so the disposed dialog holds no reference to them.
            dialog.InspectCommand?.Dispose();
            dialog.DismissCommand?.Dispose();

            dialog.InspectCommand = null;
            dialog.DismissCommand = null;
            dialog.DataContext    = null;

            // PopAny is called on the options' message store after the commands built over it have
            // been disposed.
            m_editor.Options.Messages.PopAny();
        }

        return Task.CompletedTask;
    }

    /// <summary>Model on changed event.</summary>
    protected virtual void OnModelChanged()
    {
        CanExecute = m_editor.Codes.HasCodes;
    }

    /// <inheritdoc />
    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString( "Error Opening Language Options",
            1110 );
    }
}
