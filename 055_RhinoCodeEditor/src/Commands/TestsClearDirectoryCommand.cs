using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Clear tests command
/// </summary>
[CommandIdentity("editor.testsClearDir")]
public class TestsClearDirectoryCommand : Rhino.Runtime.Code.Editor.Commands.TestsClearDirectoryCommand<IMainEditor>
{
  /// <summary>
  /// Clear tests command
  /// </summary>
  public TestsClearDirectoryCommand()
  {
    // Only the localized labels are set; removing tests from the panel happens in the base.
    Title = Rhino.UI.Localization.LocalizeString("Clear Tests Explorer", 853) /* Clear Tests Explorer */;
    Description = Rhino.UI.Localization.LocalizeString("Remove tests from panel", 854) /* Remove tests from panel */;
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Clearing Tests", 855) /* Error Clearing Tests */;
}
