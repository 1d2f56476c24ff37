/*
 * Runs one linked project code item, taken from construction or from command arguments. The
 * command waits until the code's language is ready, then restores the code and runs it. Other item
 * kinds are skipped, and failures are shown as error messages.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectRunOneCommand<TEditor>
    : EditorItemCommand<TEditor, IProjectItem>
    where TEditor : IMainEditor
  {
    protected ProjectRunOneCommand()
    {
      // Starts enabled because this constructor has no item to check.
      CanExecute = true;
    }

    protected ProjectRunOneCommand(
      TEditor editor, IProjectItem item) : base(
        editor, item)
    {
      // Enablement comes from the given item through CanExecuteWith.
      CanExecute = CanExecuteWith(item);
    }

    /// <summary>
    /// Only linked Code items qualify; resources are not runnable here.
    /// </summary>
    public override bool CanExecuteWith(IProjectItem item)
    {
      // assuming project item is available inherently
      return item.IsLinked &&
        item.Kind is ProjectItemKind.Code;
    }

    public override Task Execute(CancellationToken token)
    {
      // A null m_item or a non-code item ends in a completed task without running anything.
      if (m_item?.TryGet(out ProjectCode code) ?? false)
        return Execute(code, token);

      return Task.CompletedTask;
    }

    public override Task Execute(CommandArgs<IProjectItem> args, CancellationToken token)
    {
      if (args.Argument.TryGet(out ProjectCode code))
        return Execute(code, token);

      return Task.CompletedTask;
    }

    protected virtual async Task Execute(ProjectCode code, CancellationToken token)
    {
      try
      {
        // Project codes are script code
        // Restore and run
        await m_editor.Languages
          .WaitLanguageReadyAsync(code);

        // Runs only after the language wait has completed.
        await m_editor.Codes.RestoreAndRun(code);
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error running project code | {e}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }
  }
}
