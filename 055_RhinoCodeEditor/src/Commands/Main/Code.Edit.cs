/*
 * Defines editor commands to rename and to delete the active script. Renaming builds a
 * ScriptRenameVM from the code and its language id, shows it in an EditorRenameDialog styled by
 * the current theme, and detaches the view model when the dialog ends. Deleting only supplies the
 * confirmation text and error messages; the base command drives the prompt and the deletion.
 */
using Eto.Forms;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>Represents a command to rename a codes.</summary>
[CommandIdentity("editor.renameCode")]
public class CodeRenameCommand< TEditor > : CodeRenameCommand< TEditor, Window, ScriptRenameVM, EditorRenameDialog >
    where TEditor : IMainEditor
{
    /// <summary>Initializes a new instance of the <see cref="CodeRenameCommand"/> class.</summary>
    public CodeRenameCommand()
    {
        Title = Localization.LocalizeString( "Rename", 1092 );
        LongTitle = Localization.LocalizeString( "Rename Script", 1093 );

        Description = Localization.LocalizeString( "Rename active script",
            1094 );
    }

    /// <inheritdoc />
    protected override ScriptRenameVM CreateScriptRenameAspect( Code code )
    {
        // The view model receives the code's language id along with the code itself.
        return new ScriptRenameVM( code.Language.Id, code );
    }

    /// <inheritdoc />
    protected override EditorRenameDialog BeginDialog( Window parent, ScriptRenameVM aspect, Code _ )
    {
        var dialog = new EditorRenameDialog( parent, aspect );

        // Binds the dialog's theme to the registry's CurrentTheme, so the dialog takes the active
        // editor theme.
        dialog.ThemeBinding.Bind( ThemeRegistry.Service, s => s.CurrentTheme );

        return dialog;
    }

    /// <inheritdoc />
    protected override void EndDialog( EditorRenameDialog dialog )
    {
        // DataContext is cleared before the base teardown, so the dialog no longer holds the
        // rename view model once it is closed.
        dialog.DataContext = null;
        base.EndDialog( dialog );
    }

    /// <inheritdoc />
    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString( "Error Renaming Script",
            1095 );
    }
}

/// <summary>Represents a command to delete a codes.</summary>
[CommandIdentity("editor.deleteCode")]
public class CodeDeleteCommand< TEditor > : CodeDeleteCommand< TEditor, Window >
    where TEditor : IMainEditor
{
    /// <summary>Initializes a new instance of the <see cref="CodeDeleteCommand"/> class.</summary>
    public CodeDeleteCommand()
    {
        Title = Localization.LocalizeString( "Delete", 1096 );
        LongTitle = Localization.LocalizeString( "Delete Script", 1097 );

        Description = Localization.LocalizeString( "Delete active script",
            1098 );
    }

    /// <inheritdoc />
    protected override string GetDeletePromptQuestion( ICode code )
    {
        // The localized question is filled with the code's Title, e.g. a code titled "x.py" gives:
        // Are you sure you want to delete and close "x.py"?
        return string.Format( Localization.LocalizeString( "Are you sure you want to delete and close \"{0}\"?",
            1099 ), code.Title );
    }

    /// <inheritdoc />
    protected override string GetDeletePromptCaption( ICode _ )
    {
        return Localization.LocalizeString( "Delete Script?", 1100 );
    }

    /// <inheritdoc />
    protected override string GetMissingStorageSiteErrorMessage( Uri uri )
    {
        // The Uri is formatted through its string form into the {0} slot of the localized message.
        return string.Format( Localization.LocalizeString( "Can not find script at {0}",
            1101 ), uri );
    }

    /// <inheritdoc />
    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString( "Error Deleting Script",
            1102 );
    }
}
