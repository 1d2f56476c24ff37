/*
 * Drives the creation of a new entry in a mutable site library. The subclass builds a make aspect
 * and a dialog around it, the dialog runs, and the URI that the aspect yields is handed to the
 * library's Make. CanExecute is set once, from the aspect's IsMutable, when the command is
 * constructed, and nothing here updates it afterwards.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class SiteMakeCommand<TEditor, TParent, TAspect, TMakeAspect, TDialog>
  : EditorCommand<TEditor, TParent>
    where TEditor : IEditor
    where TAspect : ISiteAspect
    where TMakeAspect : ISiteMakeAspect
    where TDialog : IEditorDialog
  {
    protected readonly TAspect m_aspect;
    protected readonly ILibraryPath m_path;

    public SiteMakeCommand(TEditor editor, TAspect aspect, ILibraryPath path)
    {
      m_editor = editor;
      m_aspect = aspect;
      m_path = path;
      CanExecute = aspect.IsMutable;
    }

    public override Task Execute(TParent parent, CancellationToken token)
    {
      try {
        // A library that offers no mutable view ends the command quietly, with no message shown.
        if (!m_aspect.TryGetMutable(out IStorageSiteLibraryMutable mutable))
          return Task.CompletedTask;
        // The using blocks are nested, so the dialog is disposed before the aspect it was built
        // on.
        using (var aspect = CreateMakeAspect(m_aspect, m_path)) {
          using (var dialog = BeginDialog(parent, aspect)) {
            dialog.Open();
            // EndDialog runs before the cancel check, so overrides see every dialog that closes,
            // including canceled ones.
            EndDialog(dialog);
            if (dialog.IsCanceled) return Task.CompletedTask;
            // A dialog that closed without being canceled but left no valid URI is reported as an
            // error, and Make is not called.
            if (!aspect.TryGet(out Uri uri)) {
              m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
              return Task.CompletedTask;
            }
            mutable.Make(uri);
          }
        }
      }
      catch (Exception exception) {
        RhinoCode.Logger.Error($"Error adding new uri to site library | {exception}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      return Task.CompletedTask;
    }

    protected abstract TMakeAspect CreateMakeAspect(TAspect aspect, ILibraryPath path);

    protected abstract TDialog BeginDialog(TParent parent, TMakeAspect aspect);

    protected virtual void EndDialog(TDialog dialog)
    {
    }
  }
}
