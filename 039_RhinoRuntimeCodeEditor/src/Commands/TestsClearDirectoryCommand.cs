/*
 * Closes the editor's test library, logging and reporting any failure as an error message.
 * Availability follows the Tests Status after binding.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands;

/// <summary>
/// Command to clear the tests directory.
/// </summary>
public abstract class TestsClearDirectoryCommand<TEditor>
  : EditorCommand<TEditor>
  where TEditor : IMainEditor
{
  protected TestsClearDirectoryCommand()
  { }

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind(OnModelChanged, editor.Tests, "Status");
  }

  public override async Task Execute(CancellationToken token)
  {
    try
    {
      await m_editor.Tests.Close();
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error closing tests | {ex}");
      m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }
  }

  protected virtual void OnModelChanged()
  {
    // Stricter than the change-directory command: only Idle enables clearing, so None disables it.
    CanExecute = m_editor.Tests.Status == TestingState.Idle;
  }
}
