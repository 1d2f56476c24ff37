/*
 * Gives the save command for the active script its shortcut, the storage dialog theme and
 * localized prompts, while the inherited base command writes the file. The base calls the
 * Code-taking overrides to build confirmation texts that name the script when its file was changed
 * or deleted outside the editor. It uses the save-prompt overloads when it needs a save location,
 * either with the script title or as a generic label.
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
/// Command to save the active file to disk
/// </summary>
[CommandIdentity("editor.saveCode")]
public class CodeSaveCommand<TEditor>
  : CodeSaveCommand<TEditor, Window>, IWindowCommand
  where TEditor : IMainEditor
{
  /// <inheritdoc />
  public Keys Shortcut { get; }

  /// <summary>
  /// Initializes a new instance of the <see cref="CodeSaveCommand{TEditor}"/> class.
  /// </summary>
  public CodeSaveCommand() : base()
  {
    // The plain modifier plus S; Save As and Save All add Shift or Alt to this same letter.
    Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.S;

    // Each text has its own localization id, distinct from those of the matching save-all and
    // close prompts.
    Title = Localization.LocalizeString("Save", 1021);
    Description = Localization.LocalizeString("Save active script", 1022);
    // Keys wraps Shortcut and therefore must be set after it.
    Keys = new ShortKeys(Shortcut);
  }

  /// <inheritdoc />
  protected override StorageSiteTheme GetStorageSiteTheme() => ThemeRegistry.Service.GetStorageSiteTheme();

  /// <inheritdoc />
  protected override string GetSaveExpiredPromptQuestion(Code code) => Localization.LocalizeString("Script file has changed outside of editor. Do you want to overwrite file contents?", 1023);

  /// <inheritdoc />
  protected override string GetSaveExpiredPromptCaption(Code code) => string.Format(Localization.LocalizeString("Overwrite \"{0}\"?", 1024), code.Title);

  /// <inheritdoc />
  protected override string GetSaveDeletedPromptQuestion(Code code) => Localization.LocalizeString("Script file has been deleted outside of editor. Do you want to recreate the file?", 1025);

  /// <inheritdoc />
  protected override string GetSaveDeletedPromptCaption(Code code) => string.Format(Localization.LocalizeString("Recreate \"{0}\"?", 1026), code.Title);

  /// <inheritdoc />
  protected override string GetSavePrompt(Code code) => string.Format(Localization.LocalizeString("Save Script ({0})", 1027), code.Title);

  /// <inheritdoc />
  protected override string GetSavePrompt() => Localization.LocalizeString("Save Script", 1028);

  /// <inheritdoc />
  protected override string GetErrorMessage() => Localization.LocalizeString("Error Saving Script", 1029);
}
