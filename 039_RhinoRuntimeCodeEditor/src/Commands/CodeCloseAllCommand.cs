/*
 * Closes every unlocked code open in the editor in one pass, asking to save each code that can be
 * saved before it is dropped. Bind ties OnModelChanged to the code list's Count, so the command is
 * enabled only while more than one code is open. Execute first gathers ids and then removes them
 * all in one call, so a canceled or failed save ends the run with every code still open.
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
  public abstract class CodeCloseAllCommand<TEditor, TParent> : CodeEndCommand<TEditor, TParent> where TEditor : IEditor
  {
    protected CodeCloseAllCommand() : base() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, "Count");
    }

    public override async Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        var remove = new HashSet<Guid>();
        foreach (var item in m_editor.Codes.GetItems())
        {
          // Locked codes are skipped here, so they stay open after the bulk removal.
          if (item.Locked) continue;

          var code = item.Code;

          if (CanBeSaved(item))
          {
            // make code current so it's easier for user to know which code dialog is about
            if (m_editor.Codes.TrySetCurrent(code.Id))
            {
              // A canceled or failed save returns before Remove, so none of the collected codes is
              // closed. If TrySetCurrent fails, no prompt is shown and the code is still closed.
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

        if (remove.Count > 0)
        {
          m_editor.Codes.Remove(remove);
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error closing all codes | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      CanExecute = m_editor.Codes.Count > 1;
    }
  }
}
