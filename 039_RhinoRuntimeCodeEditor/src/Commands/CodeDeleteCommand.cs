/*
 * Deletes the current code from its storage and closes it in the editor after the user confirms.
 * Execute asks a yes/no question worded by the subclass. On Yes, it finds the first registered
 * storage site that matches the code's Uri, has that site remove the stored code, and only then
 * removes the code from the editor. If no site matches, an error naming the Uri is shown and the
 * code stays open.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeDeleteCommand<TEditor, TParent> : EditorCommand<TEditor, TParent> where TEditor : IEditor
  {
    protected abstract string GetDeletePromptQuestion(ICode code);
    protected abstract string GetDeletePromptCaption(ICode code);
    protected abstract string GetMissingStorageSiteErrorMessage(Uri uri);

    protected CodeDeleteCommand() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Preview, "IsViewing");
      Bind(OnModelChanged, editor.Codes, "IsRunning");
      Bind(OnModelChanged, editor.Codes, "Current");
      Bind(OnModelChanged, editor.Codes, "Current", nameof(ICodeItem.StoredStatus));
      Bind(OnModelChanged, editor.Codes, "Current", nameof(ICodeItem.ReadOnly));
    }

    public override async Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        m_editor.Codes.TryGetCurrent(out ICodeItem item);
        var code = item.Code;
        // Only a Yes answer continues; any other response leaves the code as it is.
        if (await m_editor.Prompts.PromptQuestionAsync(
            GetDeletePromptQuestion(code),
            GetDeletePromptCaption(code),
            false,
            true) == QuestionResponse.Yes)
        {
          if (RhinoCode.StorageSites.OfUri(code.Storage.Uri).FirstOrDefault() is { } site)
          {
            // The site removes the storage before the code is closed, so if that call throws, the
            // catch reports the error and the code stays open in the editor.
            site.Remove(code.Storage.Uri);
            m_editor.Codes.Remove(code.Id);
          }
          else
          {
            m_editor.Messages.Push(new Message(m_msgId, GetMissingStorageSiteErrorMessage(code.Storage.Uri), MessageKind.Error));
          }
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error deleting code | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      // Enabled only outside preview, while no code runs, and for a writable current code. The
      // check StoredStatus >= Stored relies on enum order: any status declared at or after Stored
      // qualifies.
      CanExecute =
          !m_editor.Preview.IsViewing &&
          !m_editor.Codes.IsRunning &&
          m_editor.Codes.TryGetCurrent(out ICodeItem item) &&
          !item.ReadOnly &&
          item.StoredStatus >= StorageStatus.Stored;
    }
  }
}
