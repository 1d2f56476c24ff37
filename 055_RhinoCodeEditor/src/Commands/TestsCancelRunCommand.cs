using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Cancel the currently running tests
/// </summary>
[CommandIdentity("editor.testsCancelCases")]
public class TestsCancelRunCommand : Rhino.Runtime.Code.Editor.Commands.TestsCancelRunCommand<IMainEditor>
{
  /// <summary>
  /// Cancel the currently running tests
  /// </summary>
  public TestsCancelRunCommand()
  {
    // The description tells users the command is enabled only during a test run; the base controls
    // that state.
    Title = Rhino.UI.Localization.LocalizeString("Cancel Test Run", 865) /* Cancel Test Run */;
    Description = Rhino.UI.Localization.LocalizeString("Cancel currently running tests (Enabled only when tests are running)", 866) /* Cancel currently running tests (Enabled only when tests are running) */;
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Cancelling Tests", 867) /* Error Cancelling Tests */;
}
