using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Change examples directory command
/// </summary>
[CommandIdentity("editor.examplesChangeDir")]
public class ExamplesChangeDirectoryCommand : Rhino.Runtime.Code.Editor.Commands.ExamplesChangeDirectoryCommand<IMainEditor, Window>, IWindowCommand
{
  /// <summary>
  /// Change examples directory
  /// </summary>
  public ExamplesChangeDirectoryCommand()
    : base(null)
  {
    // The base is passed null, and the window comes in through IWindowCommand; titles are set here
    // and the directory choice is made in the base.
    Title = Rhino.UI.Localization.LocalizeString("Change Examples Directory", 831) /* Change Examples Directory */;
    Description = Rhino.UI.Localization.LocalizeString("Select directory of example scripts", 832) /* Select directory of example scripts */;
  }

  /// <inheritdoc />
  protected override StorageSiteTheme GetStorageSiteTheme() => ThemeRegistry.Service.GetStorageSiteTheme();
  
  /// <inheritdoc />
  protected override string GetSiteOpenPrompt() => Rhino.UI.Localization.LocalizeString("Select Examples Directory", 833) /* Select Examples Directory */;
  
  /// <inheritdoc />
  protected override string GetActionTitle() => Rhino.UI.Localization.LocalizeString("Change Examples Directory", 834) /* Change Examples Directory */;
  
  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Exploring Examples Directory", 835) /* Error Exploring Examples Directory */;
}
