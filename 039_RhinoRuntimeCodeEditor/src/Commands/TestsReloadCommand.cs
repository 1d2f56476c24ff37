/*
 * Reloads the tests library. The command is enabled only while testing is idle and a library is
 * present, so a reload cannot start during a run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class TestsReloadCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IMainEditor
  {
    protected TestsReloadCommand()
    : base()
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Tests, nameof(ITestsAspect.HasLibrary));
      Bind(OnModelChanged, editor.Tests, nameof(ITestsAspect.Status));
    }

    public override async Task Execute(CancellationToken token)
    {
      try {
        await m_editor.Tests.Reload();
      }
      catch (Exception exception) {
        RhinoCode.Logger.Error($"Error reloading tests | {exception}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      // Both conditions are required: while Status is anything other than Idle, the command stays
      // disabled even if a library is loaded.
      CanExecute =
        TestingState.Idle == m_editor.Tests.Status &&
        m_editor.Tests.HasLibrary;
    }
  }
}
