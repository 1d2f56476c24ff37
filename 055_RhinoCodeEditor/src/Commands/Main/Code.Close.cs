/*
 * Defines two editor commands for closing open scripts: one closes every open script, the other
 * closes all but the active one. Each derives from a generic base command tied to an Eto Window.
 * Each supplies only its title, description, storage-site theme and the localized text for the
 * prompts about unsaved scripts, scripts changed on disk and scripts deleted on disk. The base
 * class decides when each text method is called. The overrides only build strings, and several
 * insert the code's Title into a localized format. Both classes are parallel member for member and
 * differ only in their strings and the numbers passed with them.
 */
using Eto.Forms;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>Represents a command to close all editor codes.</summary>
[CommandIdentity("editor.closeAllCodes")]
public class CodeCloseAllCommand< TEditor > : CodeCloseAllCommand< TEditor, Window >
    where TEditor : IMainEditor
{
    /// <summary>Initializes a new instance of the <see cref="CodeCloseAllCommand"/> class.</summary>
    public CodeCloseAllCommand()
    {
        // Title and Description are set in the constructor, so they already hold their localized
        // values before the command is bound to an editor or shown in a menu.
        Title = Localization.LocalizeString( "Close All", 1059 );
        Description = Localization.LocalizeString( "Close all open scripts",
            1060 );
    }

    /// <inheritdoc />
    protected override StorageSiteTheme GetStorageSiteTheme() => ThemeRegistry.Service.GetStorageSiteTheme();

    /// <inheritdoc />
    protected override string GetSaveExpiredPromptQuestion( Code _ )
    {
        return Localization.LocalizeString( "Script file (\"{}\") has changed outside of editor. Do you want to overwrite file contents?",
            1061 );
    }

    /// <inheritdoc />
    protected override string GetSaveExpiredPromptCaption( Code code )
    {
        // The format is localized first and filled in afterwards, so a translation can put the {0}
        // slot anywhere; a script titled "a.py" gives: Overwrite "a.py"?
        var format = Localization.LocalizeString( "Overwrite \"{0}\"?",
            1062 );

        return string.Format( format, code.Title );
    }

    /// <inheritdoc />
    protected override string GetSaveDeletedPromptQuestion( Code _ )
    {
        return Localization.LocalizeString( "Script file has been deleted outside of editor. Do you want to recreate the file?",
            1063 );
    }

    /// <inheritdoc />
    protected override string GetSaveDeletedPromptCaption( Code code )
    {
        // Same pattern as the overwrite caption: a code titled "a.py" yields the caption: Recreate
        // "a.py"?
        var format = Localization.LocalizeString( "Recreate \"{0}\"?",
            1064 );

        return string.Format( format, code.Title );
    }

    /// <inheritdoc />
    protected override string GetSavePromptQuestion( Code code )
    {
        // The question embeds the script's Title; for a code titled "main.py" the result is "Save
        // Changes To main.py?".
        var format = Localization.LocalizeString( "Save Changes To {0}?",
            1065 );

        return string.Format( format, code.Title );
    }

    /// <inheritdoc />
    protected override string GetSavePromptCaption( Code _ )
    {
        return Localization.LocalizeString( "Save Script Changes?",
            1066 );
    }

    /// <inheritdoc />
    protected override string GetSavePrompt( Code code )
    {
        // This overload names the specific script, e.g. "Save Script (main.py)". The parameterless
        // overload below gives the same label without a title.
        var format = Localization.LocalizeString( "Save Script ({0})", 1067 );
        return string.Format( format, code.Title );
    }

    /// <inheritdoc />
    protected override string GetSavePrompt()
    {
        return Localization.LocalizeString( "Save Script", 1068 );
    }

    /// <inheritdoc />
    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString( "Error Closing Script",
            1069 );
    }
}

/// <summary>Represents a command to close all but the highlighted code.</summary>
[CommandIdentity("editor.closeOtherCodes")]
public class CodeCloseOtherCommand< TEditor > : CodeCloseOtherCommand< TEditor, Window >
    where TEditor : IMainEditor
{
    /// <summary>Initializes a new instance of the <see cref="CodeCloseOtherCommand"/> class.</summary>
    public CodeCloseOtherCommand()
    {
        // The constructor mirrors the close-all command and differs only in its text and the
        // numbers passed with it.
        Title = Localization.LocalizeString( "Close Others", 1070 );

        Description = Localization.LocalizeString( "Close all open scripts other than active one",
            1217 );
    }

    /// <inheritdoc />
    protected override StorageSiteTheme GetStorageSiteTheme() => ThemeRegistry.Service.GetStorageSiteTheme();

    /// <inheritdoc />
    protected override string GetSaveExpiredPromptQuestion( Code _ )
    {
        return Localization.LocalizeString( "Script file (\"{}\") has changed outside of editor. Do you want to overwrite file contents?",
            1072 );
    }

    /// <inheritdoc />
    protected override string GetSaveExpiredPromptCaption( Code code )
    {
        var format = Localization.LocalizeString( "Overwrite \"{0}\"?",
            1073 );

        // With a code titled "b.cs" this gives: Overwrite "b.cs"?
        return string.Format( format, code.Title );
    }

    /// <inheritdoc />
    protected override string GetSaveDeletedPromptQuestion( Code _ )
    {
        return Localization.LocalizeString( "Script file has been deleted outside of editor. Do you want to recreate the file?",
            1074 );
    }

    /// <inheritdoc />
    protected override string GetSaveDeletedPromptCaption( Code code )
    {
        var format = Localization.LocalizeString( "Recreate \"{0}\"?",
            1075 );

        // With a code titled "b.cs" this gives: Recreate "b.cs"?
        return string.Format( format, code.Title );
    }

    /// <inheritdoc />
    protected override string GetSavePromptQuestion( Code code )
    {
        var format = Localization.LocalizeString( "Save Changes To {0}?",
            1076 );

        // The script's Title is placed into the localized format; for "b.cs" the result is "Save
        // Changes To b.cs?".
        return string.Format( format, code.Title );
    }

    /// <inheritdoc />
    protected override string GetSavePromptCaption( Code _ )
    {
        return Localization.LocalizeString( "Save Script Changes?",
            1077 );
    }

    /// <inheritdoc />
    protected override string GetSavePrompt( Code code )
    {
        var format = Localization.LocalizeString( "Save Script ({0})", 1078 );
        // Title-bearing save label, for example "Save Script (b.cs)"; the overload below omits the
        // title.
        return string.Format( format, code.Title );
    }

    /// <inheritdoc />
    protected override string GetSavePrompt()
    {
        return Localization.LocalizeString( "Save Script", 1079 );
    }

    /// <inheritdoc />
    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString( "Error Closing Script",
            1080 );
    }
}
