/*
 * Copies the filesystem path of the first selected library item to the clipboard; the clipboard
 * and the library lookup are supplied by subclasses. A library path is first made absolute against
 * the aspect's library. A code item is copied only if it has an absolute URI, and anything else is
 * silently skipped. The command is enabled whenever the aspect has a library, and errors are
 * logged and shown as editor messages.
 */
using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class LibraryCopySelectedPathCommand<TEditor, TAspect> : LibraryCommand<TEditor, TAspect> where TEditor: IEditor where TAspect: Aspects.ILibraryAspect
  {
    protected abstract void CopyToClipboard(string text);
    protected abstract Aspects.ILibraryFiltersAspect GetFilters(TAspect aspect);

    /// <summary>
    /// The library the aspect shows; relative library paths are resolved against it.
    /// </summary>
    protected abstract ILibrary GetLibrary(TAspect aspect);

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, GetLibraryAspect(editor), nameof(Aspects.ILibraryAspect.HasLibrary));
    }

    public override Task Execute(System.Threading.CancellationToken token)
    {
      try
      {
        var aspect = GetLibraryAspect(m_editor);
        if (aspect.TryGetFirstSelected(out var item))
          if (item.TryGet(out ILibraryPath libPath))
          {
            var lib = GetLibrary(GetLibraryAspect(m_editor));
            // Resolves a possibly relative library path into an absolute URI before it is
            // converted to a path.
            var uri = libPath.ToAbsolute(lib);
            CopyToClipboard(uri.ToPath());
          }
          else if (item.TryGet(out ICode code) && code.HasUri() && code.Uri.IsAbsoluteUri)
          {
            CopyToClipboard(code.Uri.ToPath());
          }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error copying library item path | {ex}");
        m_editor.Messages.Push(new Models.Message(m_msgId, GetErrorMessage(), Models.MessageKind.Error));
      }

      // The work is synchronous, so a completed task is returned even after an error.
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      var aspect = GetLibraryAspect(m_editor);
      CanExecute = aspect.HasLibrary;
    }
  }
}
