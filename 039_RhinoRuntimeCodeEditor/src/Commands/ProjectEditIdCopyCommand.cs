/*
 * Copies the publisher's unique project id as text through the subclass's CopyToClipboard, then
 * reports success or failure in the publisher's messages. It is enabled whenever the publisher is
 * not busy.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectEditIdCopyCommand<TEditor, TParent>
    : EditorCommand<TEditor, TParent>
    where TEditor : IMainEditor
  {
    public ProjectEditIdCopyCommand()
    { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Publisher, nameof(editor.Publisher.IsBusy));
    }

    public override Task Execute(TParent parent, CancellationToken token)
    {
      var messages = m_editor.Publisher.Messages;

      try
      {
        // Copy to clipboard
        var id = m_editor.Publisher.Identity.UniqueId.ValueStr ?? string.Empty;
        // Thanks to the ?? on the line above, CopyToClipboard always receives a string, and a null
        // ValueStr is copied as empty text.
        CopyToClipboard(id);

        // The information message is pushed only if the copy returned without throwing.
        messages.Push(new Message(
          m_msgId, GetCopiedMessage(), MessageKind.Information));

        return Task.CompletedTask;
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error copying project id | {e}");
        messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }

      return Task.CompletedTask;
    }

    protected abstract void CopyToClipboard(string text);
    protected abstract string GetCopiedMessage();

    protected virtual void OnModelChanged()
    {
      CanExecute = !m_editor.Publisher.IsBusy;
    }
  }
}
