using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Clear search results command
/// </summary>
[CommandIdentity("editor.testsClearSearch")]
public class TestsClearSearchCommand : Rhino.Runtime.Code.Editor.Commands.TestsClearSearchCommand<IMainEditor>
{
  /// <summary>
  /// Clear search results command
  /// </summary>
  public TestsClearSearchCommand()
  {
    // The description states the rule for the user: clearing the search shows every test item
    // again.
    Title = Rhino.UI.Localization.LocalizeString("Clear Test Search", 847) /* Clear Test Search */;
    Description = Rhino.UI.Localization.LocalizeString("Clear test search box and show all test items", 848) /* Clear test search box and show all test items */;
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Clearing Search", 849) /* Error Clearing Search */;
}
