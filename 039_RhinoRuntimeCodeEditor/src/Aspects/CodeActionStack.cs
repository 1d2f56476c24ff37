/*
 * Ties an undo/redo stack to one code item: while listening, any change to the code's text leads
 * to a TryPop call that selects text actions, and the WithTextChange helpers suspend that
 * listening while a caller applies its own edit. CodeTextAction carries the code Id and the undo
 * and redo text that a text action records.
 */
using System;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Commands;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class CodeActionStack : Commands.ActionStack
  {
    protected readonly Code m_code;

    public CodeActionStack(Code code)
      : base(50)
    {
      m_code = code;
      // Listening starts at construction, so the stack stays subscribed to m_code.Text until
      // Dispose or PauseListen; each ResumeListen adds another subscription, so calls must stay
      // paired with PauseListen.
      ResumeListen();
    }

    public void WithTextChange(Action action)
    {
      try
      {
        // The finally block re-subscribes even when the action throws, so an exception inside an
        // edit does not leave the stack deaf to later edits.
        PauseListen();
        action();
      }
      finally
      {
        ResumeListen();
      }
    }

    public T WithTextChange<T>(Func<T> action)
    {
      try
      {
        PauseListen();
        return action();
      }
      finally
      {
        ResumeListen();
      }
    }

    /// <summary>
    /// Listening resumes when the task completes, so its async edits are not seen.
    /// </summary>
    public async Task WithTextChangeAsync(Func<Task> action)
    {
      try
      {
        PauseListen();
        await action();
      }
      finally
      {
        ResumeListen();
      }
    }

    public async Task<T> WithTextChangeAsync<T>(Func<Task<T>> action)
    {
      try
      {
        PauseListen();
        return await action();
      }
      finally
      {
        ResumeListen();
      }
    }

    protected void ResumeListen()
    {
      m_code.Text.Changed += OnCodeTextChanged;
    }

    protected void PauseListen()
    {
      m_code.Text.Changed -= OnCodeTextChanged;
    }

    protected void OnCodeTextChanged(Code code, Code.TextChangedArgs args)
    {
      // An edit made while listening triggers TryPop with a predicate that matches ITextAction
      // entries only.
      TryPop((a) => a is ITextAction);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Unsubscribing here detaches the stack from the code's text so the text no longer holds
        // this handler.
        PauseListen();
      }

      base.Dispose(disposing);
    }
  }


  public abstract class CodeTextAction<TCommand> : CommandAction<TCommand>, ITextAction
    where TCommand : ICommand
  {
    /// <summary>
    /// Id is the Id of the code the action edits, not an Id of the action itself.
    /// </summary>
    public Guid Id { get; }
    public string UndoText { get; }
    public string RedoText { get; }

    public CodeTextAction(
      string title,
      TCommand command,
      Guid codeId,
      string undoText,
      string redoText)
      : base(command, title)
    {
      Id = codeId;
      UndoText = undoText;
      RedoText = redoText;
    }
  }
}
