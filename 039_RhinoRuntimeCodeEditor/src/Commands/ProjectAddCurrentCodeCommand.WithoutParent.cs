/*
 * Adds the editor's current code to the current project. OnModelChanged re-runs whenever the
 * library flag, the current code, or that code's stored status changes, and enables the command
 * only for stored code the project does not yet hold. Execute runs synchronously, and any failure
 * is logged and pushed as an error message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectAddCurrentCodeCommand<TEditor>
    : EditorCommand<TEditor>
    where TEditor: IMainEditor
  {
    #region Public 

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      Bind(OnModelChanged, editor.Projects, nameof(IProjectsAspect.HasLibrary));
      Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.Current));
      Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.Current), nameof(ICodeItem.StoredStatus));
    }

    public override Task Execute(CancellationToken token)
    {
      try
      {
        if (m_editor.Codes.TryGetCurrent(out Code code))
        {
          var prj = m_editor.Projects.Current;
          // The containment check skips a duplicate add; a LibraryCodeExistsException raised
          // anyway lands in the first catch.
          if (prj is not null && !prj.ContainsCode(code))
            prj.Add(code);
        }
      }
      catch (LibraryCodeExistsException ex)
      {
        RhinoCode.Logger.Error($"Error re-adding code that already exists in project  | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error adding project code | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }

      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      var prj = m_editor.Projects.Current;
      // Example: with a project open and a current item whose StoredStatus is below Stored, this
      // is false; once that item is stored and not yet in the project, it becomes true.
      CanExecute =
        prj is not null &&
        m_editor.Codes.TryGetCurrent(out var item) &&
        item.StoredStatus >= StorageStatus.Stored &&
        !prj.ContainsCode(item.Code);
    }

    #endregion
  }
}
