/*
 * Opens a dialog for editing the publisher's authors when a project is current. The aspect comes
 * from GetAuthorsEditorAspect and the dialog from BeginDialog. The dialog is disposed as soon as
 * Open returns, and Execute applies nothing afterwards. Availability requires a project library
 * and a publisher that is not busy, and is recomputed when either changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectEditAuthorsEditCommand<TEditor, TParent, TAspect, TDialog>
    : EditorCommand<TEditor, TParent>
    where TEditor : IMainEditor
    where TAspect : IBuildAuthorsEditorAspect
    where TDialog : IEditorDialog
  {
    public ProjectEditAuthorsEditCommand()
    { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Projects, nameof(editor.Projects.HasLibrary));
      Bind(OnModelChanged, editor.Publisher, nameof(editor.Publisher.IsBusy));
    }

    public override Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        // Check if we have a current project
        if (m_editor.Projects.Current is null)
          return Task.CompletedTask; // No project selected

        // Subclasses decide which aspect to show; the editor is passed so the aspect can be built
        // from it.
        var vm = GetAuthorsEditorAspect(m_editor);
        using (var createDialog = BeginDialog(parent, vm))
        {
          createDialog.Open();
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error editing project authors | {e}");
        // Failures are reported in the publisher's messages, not the editor's.
        m_editor.Publisher.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }

      return Task.CompletedTask;
    }

    protected abstract TAspect GetAuthorsEditorAspect(TEditor editor);
    protected abstract TDialog BeginDialog(TParent parent, TAspect aspect);

    protected virtual void EndDialog(TDialog dialog)
    { }

    protected virtual void OnModelChanged()
    {
      // Both conditions must hold; either binding above triggers this recomputation.
      CanExecute = m_editor.Projects.HasLibrary
        && !m_editor.Publisher.IsBusy;
    }
  }
}
