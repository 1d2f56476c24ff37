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
/// Command to save the active file unde a new name to disk
/// </summary>
[CommandIdentity("editor.saveCodeAs")]
public class CodeSaveAsCommand<TEditor>
  : CodeSaveAsCommand<TEditor, Window>, IWindowCommand
  where TEditor : IMainEditor
{
  /// <inheritdoc />
  public Keys Shortcut { get; }

  /// <summary>
  /// Initializes a new instance of the <see cref="CodeSaveAsCommand{TEditor}"/> class.
  /// </summary>
  public CodeSaveAsCommand() : base()
  {
    // The modifier plus Shift plus S, one step away from plain Save so that the two do not
    // collide.
    Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.Shift | Eto.Forms.Keys.S;

    Title = Localization.LocalizeString("Save As", 1030);
    Description = Localization.LocalizeString("Save active script as", 1031);
    Keys = new ShortKeys(Shortcut);
  }

  /// <inheritdoc />
  protected override StorageSiteTheme GetStorageSiteTheme() => ThemeRegistry.Service.GetStorageSiteTheme();

  /// <inheritdoc />
  protected override string GetSaveAsPrompt(Code code) => Localization.LocalizeString("Save Script As", 1032);

  /// <inheritdoc />
  protected override string GetSaveAsTitle(Code code) => code.Title;

  /// <inheritdoc />
  protected override string GetErrorMessage() => Localization.LocalizeString("Error Saving Script As", 1033);
}
