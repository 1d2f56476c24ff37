/*
 * Moves a single code one step up or down within the main editor's current project, as chosen by
 * the operation given at construction, then tries to store the project. The item comes either from
 * the instance bound at construction or from command arguments. Both paths unwrap it to a project
 * code, and only project items of code kind are accepted.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectMoveOneCommand<TEditor>
  : EditorItemCommand<TEditor, IProjectItem> where TEditor : IMainEditor
  {
    public enum Operation
    {
      Promote = 0,
      Demote = 1
    }

    protected readonly Operation m_op;

    /// <summary>
    /// The parameterless form leaves m_op at its default, Promote (0), and reports itself
    /// executable without any item.
    /// </summary>
    protected ProjectMoveOneCommand() : base() => CanExecute = true;

    protected ProjectMoveOneCommand(
      TEditor editor,
      IProjectItem item, Operation operation
      ) : base(editor, item)
    {
      m_op = operation;
      CanExecute = CanExecuteWith(item);
    }

    public override bool CanExecuteWith(
      IProjectItem item
      ) => item.Kind == ProjectItemKind.Code;

    public override Task Execute(CancellationToken token)
    {
      ProjectCode code = default;
      // When no item was bound, or the item does not unwrap to a project code, nothing happens and
      // a completed task is returned.
      return m_item?.TryGet(out code) == true ?
        Execute(code, token) : Task.CompletedTask;
    }

    public override Task Execute(
      CommandArgs<IProjectItem> args,
      CancellationToken token
      )
    {
      ProjectCode code;
      return args.Argument.TryGet(out code) == true ?
        Execute(code, token) : Task.CompletedTask;
    }

    protected virtual Task Execute(
      ProjectCode code,
      CancellationToken token
      )
    {
      try
      {
        var project = m_editor.Projects.Current;
        // Without a current project there is nothing to reorder, and no store is attempted.
        if (project is null)
          return Task.CompletedTask;

        if (m_op == Operation.Promote)
          project.Promote(code.Id);
        else
          project.Demote(code.Id);

        // The move is applied in memory first; storing follows, and the result of TryStore is not
        // checked here.
        project.TryStore();
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error(string.Format(
          "Error moving project code | {0}", e
          ));
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error
          ));
      }
      return Task.CompletedTask;
    }
  }
}
