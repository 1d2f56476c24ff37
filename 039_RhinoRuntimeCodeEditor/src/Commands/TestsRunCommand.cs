/*
 * Calls the tests aspect's Run with a null argument. The command is enabled only while the testing
 * state is Idle, which is re-checked on each Status change.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class TestsRunCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IMainEditor
  {
    protected TestsRunCommand()
    : base()
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Tests, nameof(ITestsAspect.Status));
    }

    public override async Task Execute(CancellationToken token)
    {
      try {
        // Run is awaited, so exceptions raised during the run are caught here, logged and reported
        // as an editor message.
        await m_editor.Tests.Run(null);
      }
      catch (Exception exception) {
        RhinoCode.Logger.Error($"Error running tests | {exception}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      CanExecute =
        TestingState.Idle == m_editor.Tests.Status;
    }
  }
}
