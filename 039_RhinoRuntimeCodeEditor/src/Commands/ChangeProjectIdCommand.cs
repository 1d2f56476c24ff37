/*
 * Asks the user to confirm, then resets a project identifier through the subclass's ResetId. Bind
 * ties the enabled state to the publisher's busy flag. Execute shows a yes/no question scoped to
 * the parent view, and any answer other than Yes leaves the id untouched. Exceptions are only
 * logged, with no editor message pushed.
 */
using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ChangeProjectIdCommand<TEditor, TParent> : EditorCommand<TEditor, TParent> where TEditor : IMainEditor
  {
    protected abstract void ResetId();
    protected abstract string GetPromptMessage();
    protected abstract string GetPromptCaption();    
    public ChangeProjectIdCommand()
    {
    }
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      // Re-evaluates availability whenever the publisher's IsBusy changes, so the command is
      // disabled while publishing is in progress.
      Bind(OnModelChanged, editor.Publisher, nameof(Projects.IProjectPublisher.IsBusy));
    }
    public override async Task Execute(TParent parent, System.Threading.CancellationToken token)
    {
      try
      {
        var prompt = await PromptConfirmResetAsync(parent, GetPromptMessage(), GetPromptCaption());
        if (prompt != QuestionResponse.Yes)
          return;
        
        ResetId();
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error changing project id | {ex}");
      }
    }
    protected virtual async Task<QuestionResponse> PromptConfirmResetAsync(TParent parent, string message, string caption)
    {
      // The scoped prompt is disposed once the question is answered.
      using (var prompt = m_editor.Prompts.WithView(parent))
      {
        return await prompt.PromptQuestionAsync(message, caption, false, false);
      }
    }
    protected virtual void OnModelChanged()
    {
      CanExecute = !m_editor.Publisher.IsBusy;
    }
  }
}
