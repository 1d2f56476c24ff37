/*
 * Runs the first selected test. The command is enabled only while testing is idle and something is
 * selected, and both Status and HasSelected are bound.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class TestsRunSelectedCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IMainEditor
  {
    protected TestsRunSelectedCommand()
    : base()
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Tests, nameof(ITestsAspect.Status));
      Bind(OnModelChanged, editor.Tests, nameof(ITestsAspect.HasSelected));
    }

    public override async Task Execute(CancellationToken token)
    {
      try {
        if (m_editor.Tests.TryGetSelected(out var selected)) {
          // Only the first item runs, even when several are selected. An empty selection yields
          // null, and then nothing runs.
          var first = selected.FirstOrDefault();
          // The cancellation token is passed to the test's Run, unlike TestsRunCommand, which
          // passes none.
          if (null != first) await first.Run(null, token);
        }
      }
      catch (Exception exception) {
        RhinoCode.Logger.Error($"Error running one selected test | {exception}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      // Requiring Idle keeps a second run from starting while one is in progress.
      CanExecute =
        TestingState.Idle == m_editor.Tests.Status &&
        m_editor.Tests.HasSelected;
    }
  }
}
