/*
 * Renames the current code through a dialog that a subclass builds around a rename aspect. Execute
 * creates the aspect, opens the dialog, and gives the subclass EndDialog right after Open returns.
 * It then reads the chosen Uri and name from the aspect. When the new Uri is absolute and a
 * storage site matches the old one, that site moves the stored code; otherwise only the code's
 * title changes. The aspect and the dialog are both disposed when Execute leaves their using
 * blocks.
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
  public abstract class CodeRenameCommand<TEditor, TParent, TAspect, TDialog> : EditorCommand<TEditor, TParent>
    where TEditor : IEditor where TAspect : IScriptRenameAspect where TDialog : IEditorDialog
  {
    protected abstract TAspect CreateScriptRenameAspect(Code code);
    protected abstract TDialog BeginDialog(TParent parent, TAspect aspect, Code code);

    protected CodeRenameCommand() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Preview, "IsViewing");
      Bind(OnModelChanged, editor.Codes, "Current");
      Bind(OnModelChanged, editor.Codes, "Current", nameof(ICodeItem.StoredStatus));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.IsRunning));
    }

    public override Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        m_editor.Codes.TryGetCurrent(out ICodeItem item);
        var code = item.Code;
        using (var scriptAspect = CreateScriptRenameAspect(code))
        {
          using (var dialog = BeginDialog(parent, scriptAspect, code))
          {
            // EndDialog runs right after Open returns and before the cancel check, so it sees the
            // dialog's final state.
            dialog.Open();
            EndDialog(dialog);
            if (dialog.IsCanceled)
            {
              // nop
            }
            else if (scriptAspect.TryGet(out var uri, out var name))
            {
              // if item has a storage and uri, check if new name/uri
              // combination is known to any registered storage sites
              // and allow that storage site to move it
              if (uri.IsAbsoluteUri &&
                  code.Storage?.Uri is Uri oldUri &&
                  RhinoCode.StorageSites.OfUri(oldUri).FirstOrDefault() is { } site)
              {
                try
                {
                  // A failed move is only logged, with no message for the user, and the title is
                  // not set in that case.
                  site.Move(oldUri, uri);
                }
                catch (Exception ex)
                {
                  RhinoCode.Logger.Error($"Error renaming script {code.Storage.Uri} -> \"{scriptAspect.Name}\" | {ex}");
                }
              }
              // otherwise just set the title
              else
              {
                // Reached for a relative Uri, a code without storage, or an old Uri that no site
                // claims. For example, a code with no Storage only has its Title set to the new
                // name.
                code.Title = name;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error renaming code | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }

      return Task.CompletedTask;
    }

    /// <summary>
    /// Hook that runs after the dialog closes and before its result is used; by default it does
    /// nothing.
    /// </summary>
    protected virtual void EndDialog(TDialog dialog) { }
    
    protected virtual void OnModelChanged()
    {
      // Rename is enabled outside preview, while no code runs, and for a current code whose
      // StoredStatus is not None.
      CanExecute =
          !m_editor.Preview.IsViewing &&
          !m_editor.Codes.IsRunning &&
          m_editor.Codes.TryGetCurrent(out ICodeItem item) &&
          item.StoredStatus != StorageStatus.None;
    }
  }
}
