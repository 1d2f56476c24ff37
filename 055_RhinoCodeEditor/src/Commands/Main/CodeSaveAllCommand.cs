/*
 * Gives the save-all command its shortcut, the storage dialog theme and localized prompts, while
 * the inherited base command goes through the open scripts and saves them. The prompt overrides
 * that take a Code put that script's title into the caption or prompt. This lets the texts name
 * the specific script that was changed outside the editor, deleted outside it, or needs a save
 * location. The overload without a Code returns the generic "Save Script" text.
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
/// Command to save all open files to disk
/// </summary>
[CommandIdentity("editor.saveAllCodes")]
public class CodeSaveAllCommand<TEditor>
  : CodeSaveAllCommand<TEditor, Window>, IWindowCommand
  where TEditor : IMainEditor
{
  /// <inheritdoc />
  public Keys Shortcut { get; }

  /// <summary>
  /// Initializes a new instance of the <see cref="CodeSaveAllCommand{TEditor}"/> class.
  /// </summary>
  public CodeSaveAllCommand() : base()
  {
    // The modifier plus Alt plus S keeps this apart from Save (modifier plus S) and Save As
    // (modifier plus Shift plus S).
    Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.Alt | Eto.Forms.Keys.S;

    Title = Localization.LocalizeString("Save All", 1034);
    Description = Localization.LocalizeString("Save all open scripts", 1035);
    // Built from Shortcut, so this must run after Shortcut is set.
    Keys = new ShortKeys(Shortcut);
  }

  /// <inheritdoc />
  protected override StorageSiteTheme GetStorageSiteTheme() => ThemeRegistry.Service.GetStorageSiteTheme();

  /// <inheritdoc />
  protected override string GetSaveExpiredPromptQuestion(Code code) => Localization.LocalizeString("Script file (\"{}\") has changed outside of editor. Do you want to overwrite file contents?", 1036);

  /// <inheritdoc />
  protected override string GetSaveExpiredPromptCaption(Code code) => string.Format(Localization.LocalizeString("Overwrite \"{0}\"?", 1037), code.Title);

  /// <inheritdoc />
  protected override string GetSaveDeletedPromptQuestion(Code code) => Localization.LocalizeString("Script file has been deleted outside of editor. Do you want to recreate the file?", 1038);

  /// <inheritdoc />
  protected override string GetSaveDeletedPromptCaption(Code code) => string.Format(Localization.LocalizeString("Recreate \"{0}\"?", 1039), code.Title);

  /// <inheritdoc />
  protected override string GetSavePrompt(Code code) => string.Format(Localization.LocalizeString("Save Script ({0})", 1040), code.Title);

  /// <inheritdoc />
  protected override string GetSavePrompt() => Localization.LocalizeString("Save Script", 1041);

  /// <inheritdoc />
  protected override string GetErrorMessage() => Localization.LocalizeString("Error Saving Scripts", 1042);
}
