/*
 * Reveals where the current code is stored, using the first storage site that can open for TParent
 * and matches the code's Uri. Bind refreshes availability when the current code, its stored status
 * or the preview state changes.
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
  public abstract class CodeRevealCommand<TEditor, TParent> : EditorCommand<TEditor, TParent> where TEditor : IEditor
  {
    protected abstract string GetMissingStorageSiteErrorMessage();

    protected CodeRevealCommand() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, "Current", nameof(ICodeItem.StoredStatus));
      Bind(OnModelChanged, editor.Codes, "Current");
      Bind(OnModelChanged, editor.Preview, "IsViewing");
    }

    public override Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        if (m_editor.Codes.TryGetCurrent(out Code code) &&
            code.HasStorage)
        {
          // WhereCanOpen narrows the sites to those usable with a TParent before matching by Uri.
          // If nothing matches, a warning is pushed rather than an error.
          if (RhinoCode.StorageSites.WhereCanOpen<TParent>().OfUri(code.Storage.Uri).FirstOrDefault() is { } site)
          {
            site.Reveal<TParent>(code.Storage.Uri);
          }
          else
          {
            m_editor.Messages.Push(new Message(m_msgId, GetMissingStorageSiteErrorMessage(), MessageKind.Warning));
          }
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error revealing code storage uri | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }

      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      // Enabled outside preview when the current code has storage; whether a matching site exists
      // is only checked when the command runs.
      CanExecute =
          !m_editor.Preview.IsViewing &&
          m_editor.Codes.TryGetCurrent(out Code code) &&
          code.HasStorage;
    }
  }
}
