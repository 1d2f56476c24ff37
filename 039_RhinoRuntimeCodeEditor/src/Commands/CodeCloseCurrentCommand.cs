/*
 * Closes whatever the editor is showing. An open preview is cleared first; otherwise the current
 * unlocked code is removed after an optional save prompt. If neither applies, the editor itself is
 * closed through a command that a subclass supplies. Bind listens to HasCodes and to the current
 * item's Locked flag, but OnModelChanged keeps the command enabled either way.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeCloseCurrentCommand<TEditor, TParent> : CodeEndCommand<TEditor, TParent> where TEditor : IEditor
  {
    protected abstract ICommand GetCloseEditorCommand();

    protected CodeCloseCurrentCommand() : base() { CanExecute = true; }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, "HasCodes");
      Bind(OnModelChanged, editor.Codes, "Current", "Locked");
    }

    public override async Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        // The preview takes priority, so while a preview is open the current code is left
        // untouched.
        if (m_editor.Preview.IsViewing)
        {
          m_editor.Preview.Clear();
        }
        else if (m_editor.Codes.TryGetCurrent(out ICodeItem item) &&
            !item.Locked)
        {
          if (CanBeSaved(item))
          {
            // A canceled or failed save returns early and keeps the code open.
            switch (await PromptSaveBeforeCloseAsync(parent, item, true))
            {
              case SaveResult.SaveCanceled:
              case SaveResult.SaveFailed:
                return;
            }
          }

          m_editor.Codes.Remove(item.Code.Id);
        }
        else
        {
          // Reached when there is no current code or the current code is locked.
          await GetCloseEditorCommand().Execute();
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error closing code | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      // Without an unlocked current code, Execute closes the editor instead, so it stays enabled.
      CanExecute = true;
    }
  }
}
