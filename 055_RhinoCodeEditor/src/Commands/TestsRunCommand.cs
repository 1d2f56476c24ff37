using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Tests run command
/// </summary>
[CommandIdentity("editor.testsRunCases", CommandExposure.Public)]
public class TestsRunCommand : Rhino.Runtime.Code.Editor.Commands.TestsRunCommand<IMainEditor>
{
  /// <summary>
  /// Tests run command
  /// </summary>
  public TestsRunCommand()
  {
    // Main exposure places this command in the main command set; the run itself is done by the
    // base.
    Title = Rhino.UI.Localization.LocalizeString("Run Tests", 856) /* Run Tests */;
    Description = Rhino.UI.Localization.LocalizeString("Run all tests and show pass or fail result", 857) /* Run all tests and show pass or fail result */;
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Running Tests", 858) /* Error Running Tests */;
}
