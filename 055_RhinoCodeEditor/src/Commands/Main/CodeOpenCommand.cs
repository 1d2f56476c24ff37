/*
 * Supplies the open-file command with its shortcut, localized texts, the storage dialog theme and
 * the "any language" filter label, while the inherited base command shows the dialog and opens the
 * file.
 */
using Eto.Forms;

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
/// Command to open a file
/// </summary>
[CommandIdentity("editor.openCode")]
public class CodeOpenCommand<TEditor>
  : CodeOpenCommand<TEditor, Window>, IWindowCommand
  where TEditor : IMainEditor
{
  /// <inheritdoc />
  public Keys Shortcut { get; }

  /// <summary>
  /// Initializes a new instance of the <see cref="CodeOpenCommand{TEditor}"/> class.
  /// </summary>
  public CodeOpenCommand() : base()
  {
    // The shortcut is the UI modifier combined with O.
    Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.O;

    Title = Localization.LocalizeString("Open", 1014);
    LongTitle = Localization.LocalizeString("Open Script", 1015);
    Description = Localization.LocalizeString("Open script, project, or other files.", 1016);
    // This must follow the Shortcut assignment because it wraps that value.
    Keys = new ShortKeys(Shortcut);
  }

  /// <inheritdoc />
  protected override StorageSiteTheme GetStorageSiteTheme() => ThemeRegistry.Service.GetStorageSiteTheme();

  /// <inheritdoc />
  protected override string GetOpenPrompt() => Localization.LocalizeString("Open File", 1017);

  /// <inheritdoc/>
  protected override string GetAnyFilterDescription() => Localization.LocalizeString("Any Language (*.*)", 1512);

  /// <inheritdoc />
  protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening File", 1018);
}
