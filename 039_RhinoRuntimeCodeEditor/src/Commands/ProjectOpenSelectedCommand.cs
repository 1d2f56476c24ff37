/*
 * Opens project items in the editor. ProjectOpenSelectedCommand acts on the first selected item in
 * the projects model. ProjectOpenOneCodeCommand acts on an item given at construction or passed as
 * a command argument, and can insert at a fixed position. In both, a ProjectCode is opened as
 * script code and a ProjectResource is wrapped in a StorageEntry by its uri, while other kinds are
 * ignored. Failures are logged and pushed to the editor's messages.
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
  public abstract class ProjectOpenSelectedCommand<TEditor>
    : EditorCommand<TEditor>
    where TEditor : IMainEditor
  {
    /// <summary>
    /// Options passed to every add call this command makes.
    /// </summary>
    protected readonly AddOptions m_options;

    protected ProjectOpenSelectedCommand(AddOptions addOptions)
    {
      m_options = addOptions;
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      // Availability follows only HasSelected; OnModelChanged then inspects the first selected
      // item's kind.
      Bind(OnModelChanged,
        editor.Projects, nameof(editor.Projects.HasSelected));
    }

    public override async Task Execute(CancellationToken token)
    {
      try
      {
        if (m_editor.Projects.TryGetFirstSelected(out var item))
        {
          // The code case is tried first and returns, so the resource case is only tried for items
          // that yield no code.
          if (item.TryGet(out ProjectCode code))
          {
            await m_editor.Codes.TryAddAfterCurrent(code, m_options);
            return;
          }

          if (item.TryGet(out ProjectResource res))
          {
            // Resources are storage entries
            await m_editor.Codes.TryAddAfterCurrent(new StorageEntry(res.Uri), m_options);
            return;
          }
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error opening selected project item | {e}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      if (m_editor.Projects.TryGetFirstSelected(
        out var item))
      {
        // A selected code or resource enables the command, and any other kind disables it.
        CanExecute = item.Kind is ProjectItemKind.Code or ProjectItemKind.Resource;
      }
      else
      {
        CanExecute = false;
      }
    }
  }

  public abstract class ProjectOpenOneCodeCommand<TEditor>
    : EditorItemCommand<TEditor, IProjectItem>
    where TEditor : IMainEditor
  {
    protected readonly AddOptions m_options;
    /// <summary>
    /// When set, items are inserted at this position instead of after the current one; only the
    /// index constructor sets it.
    /// </summary>
    protected int? m_index;

    protected ProjectOpenOneCodeCommand(AddOptions addOptions)
    {
      m_options = addOptions;
      // No item is known yet with this constructor, so it starts enabled and the item arrives
      // later through the argument overload.
      CanExecute = true;
    }

    protected ProjectOpenOneCodeCommand(
      TEditor editor, AddOptions addOptions,
      IProjectItem item) : base (editor, item)
    {
      m_options = addOptions;
      // Enablement depends on the item given here, through the same check used for arguments.
      CanExecute = CanExecuteWith(item);
    }

    protected ProjectOpenOneCodeCommand(
      TEditor editor, AddOptions addOptions,
      IProjectItem item, int index) : base (editor, item)
    {
      m_options = addOptions;
      m_index = index;
      CanExecute = CanExecuteWith(item);
    }

    /// <summary>
    /// True only for linked items of kind Code or Resource; for example a linked resource passes,
    /// while an unlinked code does not.
    /// </summary>
    public override bool CanExecuteWith(IProjectItem item)
    {
      // assuming project item is available inherently
      return item.IsLinked && (
        item.Kind is ProjectItemKind.Code or
        ProjectItemKind.Resource);
    }

    public override Task Execute(CancellationToken token)
    {
      // m_item can be null after the parameterless constructor; ?? false then skips both branches
      // and the task completes doing nothing.
      if (m_item?.TryGet(out ProjectCode code) ?? false)
        return Execute(code, token);

      if (m_item?.TryGet(out ProjectResource res) ?? false)
        return Execute(res, token);

      return Task.CompletedTask;
    }

    /// <summary>
    /// This overload ignores m_item and opens args.Argument instead.
    /// </summary>
    public override Task Execute(CommandArgs<IProjectItem> args, CancellationToken token)
    {
      if (args.Argument.TryGet(out ProjectCode code))
        return Execute(code, token);

      if (args.Argument.TryGet(out ProjectResource res))
        return Execute(res, token);

      return Task.CompletedTask;
    }

    protected virtual async Task Execute(ProjectCode code, CancellationToken token)
    {
      try
      {
        // Project codes are script code
        if (m_index.HasValue)
        {
          // With an index, the code goes at that position in the editor's list.
          await m_editor.Codes.TryInsert(m_index.Value, code, m_options);
        }
        else
        {
          // Without an index, the code is placed after the current one.
          await m_editor.Codes.TryAddAfterCurrent(code, m_options);
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error opening one project code | {e}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual async Task Execute(ProjectResource resource, CancellationToken token)
    {
      try
      {
        // Project resources are a storage entry
        var entry = new StorageEntry(resource.Uri);
        // Resources follow the same index rule as codes.
        if (m_index.HasValue)
        {
          await m_editor.Codes.TryInsert(m_index.Value, entry, m_options);
        }
        else
        {
          await m_editor.Codes.TryAddAfterCurrent(entry, m_options);
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error opening one project resource | {e}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }
  }
}
