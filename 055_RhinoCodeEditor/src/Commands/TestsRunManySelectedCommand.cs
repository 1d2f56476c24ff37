using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Run selected tests from view
/// </summary>
[CommandIdentity("editor.testsRunManyCases", CommandExposure.Public)]
public class TestsRunManySelectedCommand : Rhino.Runtime.Code.Editor.Commands.TestsRunManySelectedCommand<IMainEditor>
{
  /// <summary>
  /// Run selected tests from view
  /// </summary>
  public TestsRunManySelectedCommand()
  {
    // Exposed in the main set; runs every item selected in the tests view.
    Title = Rhino.UI.Localization.LocalizeString("Run Selected Tests", 862) /* Run Selected Tests */;
    Description = Rhino.UI.Localization.LocalizeString("Run selected tests and show pass or fail result", 863) /* Run selected tests and show pass or fail result */;
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Running Tests", 864) /* Error Running Tests */;
}
