/*
 * Opens an edit dialog for the project code selected in the editor's projects aspect. The subclass
 * builds an edit aspect for that code and a dialog for the parent. Open is called, then EndDialog
 * gives subclasses a hook before the dialog is disposed. Selections that are not project code are
 * ignored, and the command is disabled while there is no project library or the publisher is busy.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectEditSelectedCommand<TEditor, TParent, TAspect, TDialog> : EditorCommand<TEditor, TParent> where TEditor : IMainEditor where TAspect : IProjectCodeEditAspect where TDialog : IEditorDialog
  {
    protected abstract TAspect GetCodeEditAspect(TEditor editor, ProjectCode code);
    protected abstract TDialog BeginDialog(TParent parent, TAspect aspect);

    protected ProjectEditSelectedCommand()
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Projects, nameof(ILibraryAspect.HasLibrary));
      Bind(OnModelChanged, editor.Publisher, nameof(IProjectPublisher.IsBusy));
    }

    public override Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        if (m_editor.Projects.TryGetFirstSelected(out IProjectItem projectItem)
          && projectItem.TryGet(out ProjectCode code))
        {
          var aspect = GetCodeEditAspect(m_editor, code);
          // The using block disposes the dialog after Open and EndDialog, even when either of them
          // throws.
          using (var dialog = BeginDialog(parent, aspect))
          {
            dialog.Open();
            EndDialog(dialog);
          }
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error editing project code | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));

      }
      return Task.CompletedTask;
    }
    
    protected virtual void EndDialog(TDialog dialog)
    {
      
    }

    protected virtual void OnModelChanged()
    {
      CanExecute = m_editor.Projects.HasLibrary
          && m_editor.Publisher.IsBusy == false;
    }
  }

}
