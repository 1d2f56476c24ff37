/*
 * Adds the editor's current code to the current project when it is not already part of it.
 * Availability is recomputed when the projects library, the current code, or that code's stored
 * status changes. It requires a project, a current code that has been stored, and that the code is
 * not yet in the project. A duplicate add is logged separately from other failures, though both
 * push the same error message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectAddSelectedCodeCommand<TEditor> : EditorCommand<TEditor> where TEditor : IMainEditor
  {
    protected ProjectAddSelectedCodeCommand()
    {
    }
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Projects, nameof(ILibraryAspect.HasLibrary));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.Current));
      // Tracks StoredStatus on the current code item, so a change in its stored state re-evaluates
      // availability.
      Bind(OnModelChanged, editor.Codes, nameof(Aspects.ICodesAspect.Current), nameof(Aspects.ICodeItem.StoredStatus));
    }
    public override Task Execute(CancellationToken token)
    {
      try
      {
        if (m_editor.Codes.TryGetCurrent(out Code code))
        {
          var project = m_editor.Projects.Current;
          if (project != null && project.ContainsCode(code) == false)
          {
            project.Add(code);
          }
        }
      }
      catch (LibraryCodeExistsException ex)
      {
        RhinoCode.Logger.Error($"Error re-adding code that already exists in project  | {ex}");
        m_editor.Messages.Push(new Models.Message(m_msgId, GetErrorMessage(), Models.MessageKind.Error));
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error adding project code | {ex}");
        m_editor.Messages.Push(new Models.Message(m_msgId, GetErrorMessage(), Models.MessageKind.Error));
      }
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      var project = m_editor.Projects.Current;
      // Unsaved code is excluded because StoredStatus must reach at least Stored.
      CanExecute = project != null
        && m_editor.Codes.TryGetCurrent(out ICodeItem codeItem)
        && codeItem.StoredStatus >= StorageStatus.Stored
        && project.ContainsCode(codeItem.Code) == false;
    }
  }
}
