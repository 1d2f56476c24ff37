using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Clear results command
/// </summary>
[CommandIdentity("editor.testsClearResults")]
public class TestsClearResultsCommand : Rhino.Runtime.Code.Editor.Commands.TestsClearResultsCommand<IMainEditor>
{
  /// <summary>
  /// Clear results command
  /// </summary>
  public TestsClearResultsCommand()
  {
    // Only the localized labels and error text are set here; results are cleared by the base.
    Title = Rhino.UI.Localization.LocalizeString("Clear Test Results", 850) /* Clear Test Results */;
    Description = Rhino.UI.Localization.LocalizeString("Clear test results", 851) /* Clear test results */;
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Clearing Test Results", 852) /* Error Clearing Test Results */;
}
