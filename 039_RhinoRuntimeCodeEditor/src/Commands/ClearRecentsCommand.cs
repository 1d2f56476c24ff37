/*
 * Asks the user to confirm, then empties both the recent-project and recent-code lists of the main
 * editor. Any failure is logged and shown as an editor error message. Availability is recomputed
 * from the recent-code list alone.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ClearRecentsCommand<TEditor>
  : EditorCommand<TEditor> where TEditor : IMainEditor
  {
    protected abstract string GetClearRecentsQuestionCaption();

    protected abstract string GetClearRecentsQuestionMessage();

    protected ClearRecentsCommand() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      Bind(OnModelChanged,
        editor.Recents.Codes, nameof(IListAspect<RecentCode>.HasItems));
    }

    public override async Task Execute(CancellationToken token)
    {
      try
      {
        var result = await m_editor.Prompts.PromptQuestionAsync(
          GetClearRecentsQuestionMessage(),
          GetClearRecentsQuestionCaption(),
          false, true
          );
        // Only an explicit Yes clears anything; any other response leaves both lists as they were.
        if (result == QuestionResponse.Yes)
        {
          // Projects are cleared first, so if that call throws, the code list is left untouched
          // and the catch block reports the error.
          m_editor.Recents.Projects.Clear();
          m_editor.Recents.Codes.Clear();
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error(string.Format(
          "Error clearing recent codes | {0}", e
          ));
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error
          ));
      }
    }

    protected virtual void OnModelChanged()
    {
      CanExecute = m_editor.Recents.Codes.HasItems;
    }
  }
}
