using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Find and replace text 
/// </summary>
[CommandIdentity("editor.findReplace")]
public class SearchFindReplaceTextCommand : Rhino.Runtime.Code.Editor.Commands.SearchFindReplaceTextCommand<IMainEditor>, IKeyboardCommand
{
  /// <summary>
  /// Platform modifier plus F opens search and replace.
  /// </summary>
  public Eto.Forms.Keys Shortcut { get; } = RhinoCodeEditor.UI.Extensions.Modifier | Eto.Forms.Keys.F;

  /// <summary>
  /// Find and replace text 
  /// </summary>
  public SearchFindReplaceTextCommand()
  {
    Title = Rhino.UI.Localization.LocalizeString("Search and Replace", 824) /* Search and Replace */;
    Description = Rhino.UI.Localization.LocalizeString("Search for text and replace", 825) /* Search for text and replace */;
  }

  /// <inheritdoc />
  public override async Task Execute(CancellationToken token)
  {
    // The search browser is shown only after the base step completes; if the base throws, the tray
    // is left as it was.
    await base.Execute(token);
    m_editor.CurrentBrowser = BrowserTray.Search;
    m_editor.ShowBrowser = true;
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Opening Search", 826) /* Error Opening Search */;
}
