/*
 * Base for commands that replace the publisher's project identity after a yes/no confirmation.
 * Execute asks through PromptConfirmResetAsync and calls the subclass's ResetId only on Yes.
 * Availability follows the publisher's IsBusy flag. Errors go to the publisher's message list
 * rather than the editor's.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectChangeIdCommand<TEditor, TParent>
    : EditorCommand<TEditor, TParent>
    where TEditor : IMainEditor
  {
    public ProjectChangeIdCommand()
    { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Publisher, nameof(editor.Publisher.IsBusy));
    }

    public override async Task Execute(TParent parent, CancellationToken token)
    {
      // Captured before the try so the catch block can report to the same list.
      var messages = m_editor.Publisher.Messages;

      try
      {
        // Prompt to confirm reset
        var result = await PromptConfirmResetAsync(
          parent,
          GetPromptMessage(),
          GetPromptCaption());

        // Any response other than Yes leaves the identity unchanged.
        if (result is not QuestionResponse.Yes) return;

        ResetId();
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error changing project id | {e}");
        messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    /// <summary>
    /// The one step subclasses supply, such as pasting an id or generating a new one.
    /// </summary>
    protected abstract void ResetId();
    protected abstract string GetPromptMessage();
    protected abstract string GetPromptCaption();
    
    /// <summary>
    /// The prompt scope is disposed once the question is answered.
    /// </summary>
    protected virtual async Task<QuestionResponse> PromptConfirmResetAsync(
      TParent parent, string message, string caption)
    {
      // Use WithView for the UI parent
      using (var prompt = m_editor.Prompts.WithView(parent))
      {
        // Awaiting inside the using keeps the prompt scope alive until the question is answered.
        return await prompt.PromptQuestionAsync(
          message,
          caption);
      }
    }

    protected virtual void OnModelChanged()
    {
      // Disabled while the publisher is busy.
      CanExecute = !m_editor.Publisher.IsBusy;
    }
  }
}
