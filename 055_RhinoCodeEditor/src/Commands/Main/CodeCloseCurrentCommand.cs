/*
 * Supplies the editor-specific parts of closing the active script, while the inherited base
 * command runs the close itself. The base gets the command that closes the editor from the
 * editor's own command set, and the storage dialog theme from the theme registry. It also gets
 * localized prompt texts for three cases: unsaved changes, a file changed outside the editor, and
 * a file deleted outside the editor. Each override only returns a value or a text when the base
 * asks for it. This class keeps no state beyond the shortcut that is set in the constructor.
 */
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

using Keys = Eto.Forms.Keys;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Command to close the active script
/// </summary>
[CommandIdentity("editor.closeCurrentCode")]
public class CodeCloseCurrentCommand<TEditor>
  : CodeCloseCurrentCommand<TEditor, Window>, IWindowCommand
  where TEditor : IMainEditor
{
  /// <inheritdoc />
  public Keys Shortcut { get; }

  /// <summary>
  /// Initializes a new instance of the <see cref="CodeCloseCurrentCommand{TEditor}"/> class.
  /// </summary>
  public CodeCloseCurrentCommand() : base()
  {
    // The shortcut is the UI modifier from UI.Extensions combined with W by a flag OR. It is fixed
    // at construction because the property has only a getter.
    Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.W;

    // Each visible string is looked up by its own numeric localization id, so reusing an id would
    // show another string's translation.
    Title = Localization.LocalizeString("Close", 1047);
    LongTitle = Localization.LocalizeString("Close Script", 1048);
    Description = Localization.LocalizeString("Close active script", 1049);
    // Keys is built from Shortcut, so it must stay after Shortcut is assigned; otherwise it would
    // wrap the default empty key value.
    Keys = new ShortKeys(Shortcut);
  }

  /// <inheritdoc />
  protected override Rhino.Runtime.Code.Editor.Commands.ICommand GetCloseEditorCommand() => m_editor.Commands.CloseEditorCommand;

  /// <inheritdoc />
  protected override StorageSiteTheme GetStorageSiteTheme() => ThemeRegistry.Service.GetStorageSiteTheme();

  /// <inheritdoc />
  protected override string GetSaveExpiredPromptQuestion(Code code) => Localization.LocalizeString("Script file (\"{}\") has changed outside of editor. Do you want to overwrite file contents?", 1050);

  /// <inheritdoc />
  protected override string GetSaveExpiredPromptCaption(Code code) => string.Format(Localization.LocalizeString("Overwrite \"{0}\"?", 1051), code.Title);

  /// <inheritdoc />
  protected override string GetSaveDeletedPromptQuestion(Code code) => Localization.LocalizeString("Script file has been deleted outside of editor. Do you want to recreate the file?", 1052);

  /// <inheritdoc />
  protected override string GetSaveDeletedPromptCaption(Code code) => string.Format(Localization.LocalizeString("Recreate \"{0}\"?", 1053), code.Title);

  /// <inheritdoc />
  protected override string GetSavePromptQuestion(Code code) => string.Format(Localization.LocalizeString("Save Changes To {0}?", 1054), code.Title);

  /// <inheritdoc />
  protected override string GetSavePromptCaption(Code code) => Localization.LocalizeString("Save Script Changes?", 1055);

  /// <inheritdoc />
  protected override string GetSavePrompt(Code code) => string.Format(Localization.LocalizeString("Save Script ({0})", 1056), code.Title);

  /// <inheritdoc />
  protected override string GetSavePrompt() => Localization.LocalizeString("Save Script", 1057);

  /// <inheritdoc />
  protected override string GetErrorMessage() => Localization.LocalizeString("Error Closing Script", 1058);
}
