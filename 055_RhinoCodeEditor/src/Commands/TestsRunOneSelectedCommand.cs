using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Execution;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Run the selected test from view
/// </summary>
[CommandIdentity("editor.testsRunOneCase", CommandExposure.Public)]
public class TestsRunOneSelectedCommand : Rhino.Runtime.Code.Editor.Commands.TestsRunOneSelectedCommand<IMainEditor>
{
  /// <summary>
  /// Run the selected test from view
  /// </summary>
  public TestsRunOneSelectedCommand()
  {
    // Exposed in the main set; runs only the single item selected in the tests view.
    Title = Rhino.UI.Localization.LocalizeString("Run Test", 859) /* Run Test */;
    Description = Rhino.UI.Localization.LocalizeString("Run test and show pass or fail result", 860) /* Run test and show pass or fail result */;
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Running Tests", 861) /* Error Running Tests */;
}
