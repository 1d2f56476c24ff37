/*
 * Closes all unlocked codes except the current one, asking to save each savable code before it
 * goes. Execute remembers the current item and walks every item. It briefly makes each savable
 * code current so the prompt is about the visible code, and it collects ids to remove at the end.
 * After the loop the remembered code is made current again, before the batch removal.
 * OnModelChanged enables the command only when a current code exists and more than one code is
 * open.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeCloseOtherCommand<TEditor, TParent> : CodeEndCommand<TEditor, TParent> where TEditor : IEditor
  {
    protected CodeCloseOtherCommand() : base() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, "Count");
    }

    public override async Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        m_editor.Codes.TryGetCurrent(out ICodeItem current);
        var remove = new HashSet<Guid>();
        foreach (var item in m_editor.Codes.GetItems())
        {
          if (item.Locked) continue;

          var code = item.Code;
          // The current code is matched by id and is never closed.
          if (code.Id == current.Code.Id) continue;

          if (CanBeSaved(item))
          {
            // make code current so it's easier for user to know which code dialog is about
            if (m_editor.Codes.TrySetCurrent(code.Id))
            {
              // A canceled or failed save returns before any removal, so nothing is closed and the
              // prompted code stays current.
              switch (await PromptSaveBeforeCloseAsync(parent, item, true))
              {
                case SaveResult.SaveCanceled:
                case SaveResult.SaveFailed:
                  return;
              }
            }
          }

          remove.Add(code.Id);
        }

        // Restores the selection that the prompts in the loop moved.
        m_editor.Codes.TrySetCurrent(current.Code.Id);
        m_editor.Codes.Remove(remove);
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error closing other codes | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      CanExecute =
          m_editor.Codes.TryGetCurrent(out ICodeItem item) &&
          m_editor.Codes.Count > 1;
    }
  }
}
