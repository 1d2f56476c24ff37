/*
 * Runs the first selected test package, enabled only when a test is selected and testing is idle.
 * The two bindings compute the same condition, each from its changed property plus a fresh read of
 * the other, so a change to either Status or HasSelected updates CanExecute. Run failures are
 * logged and reported as an error message.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class TestsRunOneSelectedCommand<TEditor> : EditorCommand<TEditor> where TEditor : IMainEditor
  {
    protected TestsRunOneSelectedCommand()
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(
        (TestingState v) => CanExecute = v == TestingState.Idle && editor.Tests.HasSelected,
        editor.Tests, nameof(ITestsAspect.Status)
      );
      Bind(
        (bool v) => CanExecute = v && editor.Tests.Status == TestingState.Idle,
        editor.Tests, nameof(ILibraryAspect<ITestItem>.HasSelected)
      );
    }

    public override async Task Execute(CancellationToken token)
    {
      try
      {
        if (m_editor.Tests.TryGetSelected(out var selected))
        {
          // Only the first selected item runs; a selection whose first item is null does nothing.
          var _package = selected.FirstOrDefault();
          if (_package != null)
          {
            await _package.Run(null);
          }
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error running one selected test | {e}");
        m_editor.Prompts.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }
  }
}
