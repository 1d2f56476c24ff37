/*
 * Duplicates the current code by delegating to the code list's TryDuplicateCurrent. The call is
 * awaited so that failures land in the catch, which logs them and shows an error message. The
 * command is enabled whenever a current code exists, and this is rechecked each time Current
 * changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeDuplicateCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
  {
    protected CodeDuplicateCommand() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, "Current");
    }

    public override async Task Execute(CancellationToken token)
    {
      try
      {
        await m_editor.Codes.TryDuplicateCurrent();
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error duplicating current code | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      CanExecute = m_editor.Codes.TryGetCurrent(out ICodeItem _);
    }
  }
}
