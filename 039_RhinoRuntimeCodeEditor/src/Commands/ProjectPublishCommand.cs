/*
 * Publishes the current project. When the project can be saved, it first demands a confirmed,
 * successful save, then opens a publish dialog over a publisher aspect in publisher mode. Five
 * helper commands are created, bound to the editor and attached to the aspect while the dialog is
 * open. A Tested handler offers to jump to the tests after a failed test, and a cancel handler
 * asks before modified work is discarded. After the dialog closes, a canceled dialog resets the
 * publisher's test state, then the handler and helpers are detached and the aspect's messages are
 * cleared.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Commands
{
  #region Project Publish

  public abstract class ProjectPublishCommand<TEditor, TParent, TAspect, TDialog>
                      : ProjectStoreCommand<TEditor, TParent>
    where TEditor : IMainEditor
    where TAspect : IPublisherAspect
    where TDialog : IEditorDialog
  {
    #region Methods

    protected abstract bool IsFocusingOnTests();
    protected abstract void FocusOnTests();

    protected abstract TAspect GetPublisherAspect(TEditor editor);
    protected abstract IEditorCommand CreateIdResetCommand(TAspect aspect);
    protected abstract IEditorCommand CreateIdPasteCommand(TAspect aspect);
    protected abstract IEditorCommand CreateIdCopyCommand(TAspect aspect);
    protected abstract IEditorToggleCommand CreateToggleAuthorGroupCommand(TAspect aspect);
    protected abstract IEditorCommand CreateAuthorsEditCommand(TAspect aspect);

    protected abstract TDialog BeginDialog(TParent parent, TAspect aspect);

    protected abstract string GetSkipPromptMessage();
    protected abstract string GetSkipPromptCaption();
    protected abstract string GetTestInspectPromptMessage();
    protected abstract string GetTestInspectPromptCaption();

    protected abstract string GetSavePromptQuestion(IProject project);
    protected abstract string GetSavePromptCaption(IProject project);

    #endregion

    #region Construction

    protected ProjectPublishCommand()
    { }

    #endregion

    #region Methods

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      Bind(OnModelChanged, editor.Projects, "HasLibrary");
    }

    public override async Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        // there should be already an open project
        var project = m_editor.Projects.Current;
        if (project is null)
          return;

        // if the project can be/is saved then make sure it is saved
        if (CanBeSaved(m_editor.Projects))
        {
          // Publishing cannot go ahead on an unsaved project that could be saved. Any answer other
          // than Yes, or any save result other than SaveSuccess, ends Execute before the dialog is
          // built.
          var answer = await m_editor.Prompts.PromptQuestionAsync(GetSavePromptQuestion(project),
                                                                  GetSavePromptCaption(project));
          if (QuestionResponse.Yes != answer)
            return;

          // do an async save visit
          var result = await SaveProjectAsync(parent, project, true, true, false);
          if (SaveResult.SaveSuccess != result)
            return;
        }

        // edit build aspect of the project
        var publisher = GetPublisherAspect(m_editor);
        // Declared first among the using variables, this handle is disposed last, after the
        // dialog, the prompt scope and the helper commands.
        using var isPublisher = publisher.AsPublisherOf(project);

        // needs to be created here after publishers identity is been set!
        using var idResetCmd = CreateIdResetCommand(publisher);
        using var idPasteCmd = CreateIdPasteCommand(publisher);
        using var idCopyCmd = CreateIdCopyCommand(publisher);
        using var toggleAuthorCmd = CreateToggleAuthorGroupCommand(publisher);
        using var authorsEditCmd = CreateAuthorsEditCommand(publisher);

        // The helpers are bound to the main editor before the aspect receives them.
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
        // The prompt scope is tied to the dialog and shared by both handlers below. It is disposed
        // before the dialog.
        using var dprompts = m_editor.Prompts.WithView(dialog);

        PublishEventHandler onTested = async (result) =>
        {
          // Test has failed, for user convenience, inspect test dialog
          if (result.Failure)
          {
            var question = GetTestInspectPromptMessage();
            var caption = GetTestInspectPromptCaption();

            // keep it async, so it will not freeze the dialog
            var answer = await dprompts.PromptQuestionAsync(question, caption);
            // Only a Yes answer acts. It clears the errors on the editor's own publisher, calls
            // FocusOnTests and closes the dialog, so Open returns and the cleanup below runs.
            if (QuestionResponse.Yes == answer)
            {
              m_editor.Publisher.Messages.PopErrors();
              FocusOnTests();
              dialog.Close();
            }
          }
        };
        // The handler is subscribed only for the dialog's lifetime and removed after Open returns,
        // so later test runs do not trigger this prompt.
        publisher.Tested += onTested;

        dialog.OnCancel = async (args) =>
        {
          // user is still editing stuff, start asking...
          if (publisher.IsModified)
          {
            var question = GetSkipPromptMessage();
            var caption = GetSkipPromptCaption();
            var answer = await dprompts.PromptQuestionAsync(question, caption);
            // Any answer other than Yes keeps the dialog open. Without modifications, the cancel
            // is never questioned.
            args.Cancel = QuestionResponse.Yes != answer;
          }
        };
        dialog.Open();
        // Clearing OnCancel once Open returns drops the closure over the publisher and the prompt
        // scope.
        dialog.OnCancel = null;

        // ask the publisher to reset its test state
        if (dialog.IsCanceled)
          await publisher.Cancel();

        publisher.Tested -= onTested;

        EndDialog(dialog);

        // The helpers are detached before their using scopes dispose them, so the aspect keeps no
        // references to disposed commands.
        publisher.ResetUniqueIdCommand = null;
        publisher.PasteUniqueIdCommand = null;
        publisher.CopyUniqueIdCommand = null;
        publisher.ToggleAuthorGroupCommand = null;
        publisher.EditAuthorsCommand = null;
        publisher.Messages.PopAny();
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error publishing project | {ex}");
        // Failures are logged and reported as an editor error message instead of being propagated
        // to the caller.
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void EndDialog(TDialog dialog)
    { }

    protected virtual void OnModelChanged()
    {
      // Only HasLibrary decides CanExecute here; the publisher's busy state is not checked.
      CanExecute = m_editor.Projects.HasLibrary;
    }

    #endregion
  }

  #endregion
}
