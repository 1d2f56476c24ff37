using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Clear examples command
/// </summary>
[CommandIdentity("editor.examplesClearDir")]
public class ExamplesClearDirectoryCommand : Rhino.Runtime.Code.Editor.Commands.ExamplesClearDirectoryCommand<IMainEditor>
{
  /// <summary>
  /// Clear examples command
  /// </summary>
  public ExamplesClearDirectoryCommand()
  {
    // Only labels are set; removing the examples from the panel is the base command's work.
    Title = Rhino.UI.Localization.LocalizeString("Clear Examples Explorer", 836) /* Clear Examples Explorer */;
    Description = Rhino.UI.Localization.LocalizeString("Remove examples from panel", 837) /* Remove examples from panel */;
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Clearing Examples", 838) /* Error Clearing Examples */;
}
