/*
 * Lets a subclass open a modal dialog over an authors-editor aspect for the current project. The
 * command is enabled only while a library is open and the publisher is not busy. Bind connects
 * OnModelChanged to the "HasLibrary" and "IsBusy" properties. Execute gets the aspect, opens the
 * dialog, passes it to EndDialog and then disposes it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  #region Project Authors Edit

  public abstract class ProjectAuthorsEditCommand<TEditor, TParent, TAspect, TDialog> : EditorCommand<TEditor, TParent>
    where TEditor : IMainEditor
    where TAspect : IBuildAuthorsEditorAspect
    where TDialog : IEditorDialog
  {
    #region Methods

    protected abstract TAspect GetAuthorsEditorAspect(TEditor editor);

    protected abstract TDialog BeginDialog(TParent parent, TAspect aspect);

    #endregion

    #region Construction

    protected ProjectAuthorsEditCommand()
    { }

    #endregion

    #region Methods

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      Bind(OnModelChanged, editor.Projects, "HasLibrary");
      Bind(OnModelChanged, editor.Publisher, "IsBusy");
    }

    public override Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        // there should be already an open library
        if (m_editor.Projects.Current is null)
          return Task.CompletedTask;

        var authorsEditor = GetAuthorsEditorAspect(m_editor);

        // The using scope disposes the dialog when the try block ends, which is after EndDialog
        // has run, so an EndDialog override can still read the dialog.
        using var dialog = BeginDialog(parent, authorsEditor);
        dialog.Open();

        EndDialog(dialog);
      }
      catch (Exception ex)
      {
        // Any failure is logged and pushed as an editor error message instead of being thrown, so
        // Execute returns a completed task on every path.
        RhinoCode.Logger.Error($"Error editing project authors | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }

      return Task.CompletedTask;
    }

    protected virtual void EndDialog(TDialog dialog)
    { }

    protected virtual void OnModelChanged()
    {
      // Both bound properties feed this one check, so a change to either re-evaluates CanExecute.
      CanExecute = m_editor.Projects.HasLibrary && !m_editor.Publisher.IsBusy;
    }

    #endregion
  }

  #endregion
}
