/*
 * Clears test results. The command is enabled only when testing is idle and results exist, and
 * both Status and HasResults are bound, so a change to either re-evaluates it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class TestsClearResultsCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IMainEditor
  {
    protected TestsClearResultsCommand()
    : base()
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Tests, nameof(ITestsAspect.HasResults));
      Bind(OnModelChanged, editor.Tests, nameof(ITestsAspect.Status));
    }

    public override async Task Execute(CancellationToken token)
    {
      try {
        // Clear is awaited, so a failure inside it lands in the catch and is logged and shown as
        // an editor message instead of escaping.
        await m_editor.Tests.Clear();
      }
      catch (Exception exception) {
        RhinoCode.Logger.Error($"Error clearing tests | {exception}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      CanExecute =
        TestingState.Idle == m_editor.Tests.Status &&
        m_editor.Tests.HasResults;
    }
  }
}
