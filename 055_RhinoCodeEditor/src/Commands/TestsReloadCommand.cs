using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Tests tests tabs command
/// </summary>
[CommandIdentity("editor.testsReload")]
public class TestsReloadCommand : Rhino.Runtime.Code.Editor.Commands.TestsReloadCommand<IMainEditor>
{
  /// <summary>
  /// Tests tests tabs command
  /// </summary>
  public TestsReloadCommand()
  {
    // The directory that is reloaded is the one already chosen; this class sets only the labels.
    Title = Rhino.UI.Localization.LocalizeString("Reload Tests", 844) /* Reload Tests */;
    Description = Rhino.UI.Localization.LocalizeString("Reload tests from current directory", 845) /* Reload tests from current directory */;
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Reloading Tests", 846) /* Error Reloading Tests */;
}
