using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Change tests directory command
/// </summary>
[CommandIdentity("editor.testsChangeDir")]
public class TestsChangeDirectoryCommand : Rhino.Runtime.Code.Editor.Commands.TestsChangeDirectoryCommand<IMainEditor, Window>, IWindowCommand
{
  /// <summary>
  /// Static so other code can use the same localized prompt without creating the command.
  /// </summary>
  public static string GetSelectTestsDirectoryPrompt() => Rhino.UI.Localization.LocalizeString("Select Tests Directory", 839) /* Select Tests Directory */;
  
  /// <summary>
  /// Change Tests directory
  /// </summary>
  public TestsChangeDirectoryCommand()
    : base(null)
  {
    Title = Rhino.UI.Localization.LocalizeString("Change Tests Directory", 840) /* Change Tests Directory */;
    Description = Rhino.UI.Localization.LocalizeString("Select directory of test scripts", 841) /* Select directory of test scripts */;
  }

  /// <inheritdoc />
  protected override StorageSiteTheme GetStorageSiteTheme() => ThemeRegistry.Service.GetStorageSiteTheme();

  /// <inheritdoc />
  protected override string GetSiteOpenPrompt() => GetSelectTestsDirectoryPrompt();
  
  /// <inheritdoc />
  protected override string GetActionTitle() => Rhino.UI.Localization.LocalizeString("Change Tests Directory", 842) /* Change Tests Directory */;
  
  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Exploring Tests Directory", 843) /* Error Exploring Tests Directory */;
}
