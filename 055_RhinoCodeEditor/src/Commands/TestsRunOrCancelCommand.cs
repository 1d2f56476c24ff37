using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Command to determine Run and Cancel commands based on test cases Cancellation Token source (is running)
/// </summary>
[CommandIdentity("editor.testsRunOrCancelCases")]
public class TestsRunOrCancelCommand : EditorCommandSwitcherCommand<IMainEditor>
{
  /// <summary>
  /// Command to determine Run and Cancel commands based on test cases Cancellation Token source (is running)
  /// </summary>
  public TestsRunOrCancelCommand()
    : base(new TestsRunCommand(), new TestsCancelRunCommand())
  {
    // The switcher takes its id and labels from the run command, so it appears under the run
    // command's identity and text.
    Id = m_main.Id;
    Title = m_main.Title;
    Description = m_main.Description;
  }
}
