/*
 * Opens a modal dialog that edits the publishing identity of the current project through a
 * publisher aspect. The command is enabled only while a library is open and the publisher is not
 * busy. Execute puts the aspect into editor mode for the project, then creates five helper
 * commands, binds them to the editor and attaches them to the aspect. It then opens the dialog
 * with a cancel handler that asks for confirmation when the aspect reports changes. After the
 * dialog closes, the helpers are detached and the aspect's messages are cleared, and the using
 * scopes dispose everything in reverse order.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  #region Project Edit

  public abstract class ProjectEditCommand<TEditor, TParent, TAspect, TDialog> : EditorCommand<TEditor, TParent>
    where TEditor : IMainEditor
    where TAspect : IPublisherAspect
    where TDialog : IEditorDialog
  {
    #region Methods

    protected abstract TAspect GetPublisherAspect(TEditor editor);
    protected abstract IEditorCommand CreateIdResetCommand(TAspect aspect);
    protected abstract IEditorCommand CreateIdPasteCommand(TAspect aspect);
    protected abstract IEditorCommand CreateIdCopyCommand(TAspect aspect);
    protected abstract IEditorToggleCommand CreateToggleAuthorGroupCommand(TAspect aspect);
    protected abstract IEditorCommand CreateAuthorsEditCommand(TAspect aspect);

    protected abstract TDialog BeginDialog(TParent parent, TAspect aspect);

    protected abstract string GetSkipPromptMessage();
    protected abstract string GetSkipPromptCaption();

    #endregion

    #region Construction

    protected ProjectEditCommand()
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
        var project = m_editor.Projects.Current;
        if (project is null)
          return Task.CompletedTask;

        // edit build aspect of the project
        var publisher = GetPublisherAspect(m_editor);
        // Because using variables are disposed in reverse order, this handle is disposed last,
        // after the dialog, the prompt scope and every helper command.
        using var isEditor = publisher.AsEditorOf(project);

        // needs to be created here after publishers identity is been set!
        using var idResetCmd = CreateIdResetCommand(publisher);
        using var idPasteCmd = CreateIdPasteCommand(publisher);
        using var idCopyCmd = CreateIdCopyCommand(publisher);
        using var toggleAuthorCmd = CreateToggleAuthorGroupCommand(publisher);
        using var authorsEditCmd = CreateAuthorsEditCommand(publisher);

        // Each helper command is bound to the main editor, not to the aspect, before the aspect
        // gets a reference to it.
        idResetCmd.Bind(m_editor);
        idPasteCmd.Bind(m_editor);
        idCopyCmd.Bind(m_editor);
        toggleAuthorCmd.Bind(m_editor);
        authorsEditCmd.Bind(m_editor);

        publisher.ResetUniqueIdCommand = idResetCmd;
        publisher.PasteUniqueIdCommand = idPasteCmd;
        publisher.CopyUniqueIdCommand = idCopyCmd;
        publisher.ToggleAuthorGroupCommand = toggleAuthorCmd;
        publisher.EditAuthorsCommand = authorsEditCmd;

        using var dialog = BeginDialog(parent, publisher);

        // This prompt scope is tied to the dialog and used by the cancel handler. It is disposed
        // before the dialog because it was declared after it.
        using var dprompts = m_editor.Prompts.WithView(dialog);
        dialog.OnCancel = async (args) =>
        {
          // user is still editing stuff, start asking...
          if (publisher.IsModified)
          {
            var question = GetSkipPromptMessage();
            var caption = GetSkipPromptCaption();
            var answer = await dprompts.PromptQuestionAsync(question, caption);
            // Any answer other than Yes sets args.Cancel and keeps the dialog open. When nothing
            // is modified, args.Cancel is left untouched and the cancel proceeds.
            args.Cancel = QuestionResponse.Yes != answer;
          }
        };
        dialog.Open();
        // The handler is cleared once Open returns, so the dialog no longer holds the closure over
        // the publisher and the prompt scope.
        dialog.OnCancel = null;

        EndDialog(dialog);

        // The helpers are detached here, before their using scopes dispose them, so the aspect is
        // not left pointing at disposed commands.
        publisher.ResetUniqueIdCommand = null;
        publisher.PasteUniqueIdCommand = null;
        publisher.CopyUniqueIdCommand = null;
        publisher.ToggleAuthorGroupCommand = null;
        publisher.EditAuthorsCommand = null;
        publisher.Messages.PopAny();
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error editing project | {ex}");
        // Errors are logged and shown as an editor message, and Execute still returns a completed
        // task.
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }

      return Task.CompletedTask;
    }

    protected virtual void EndDialog(TDialog dialog)
    { }

    protected virtual void OnModelChanged()
    {
      CanExecute = m_editor.Projects.HasLibrary && !m_editor.Publisher.IsBusy;
    }

    #endregion
  }

  #endregion
}
