/*
 * Reveals the first selected library item in a storage site that can open it for the parent type.
 * Library paths are resolved to absolute URIs against the library, code items are used only when
 * their URI is absolute, and other selections are ignored. SafeOpenUri picks the first matching
 * storage site and, if none exists, pushes a warning instead of failing. Other errors are logged
 * and shown as errors.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class LibraryRevealSelectedPathCommand<TEditor, TParent, TAspect> : LibraryCommand<TEditor, TParent, TAspect> where TEditor : IEditor where TAspect : Aspects.ILibraryAspect
  {
    protected abstract string GetMissingStorageSiteErrorMessage();
    protected abstract Aspects.ILibraryFiltersAspect GetFilters(TAspect aspect);

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, GetLibraryAspect(editor), nameof(Aspects.ILibraryAspect.HasLibrary));
    }

    public override Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        var aspect = GetLibraryAspect(m_editor);
        if (aspect.TryGetFirstSelected(out var item))
          if (item.TryGet(out ILibraryPath libPath))
          {
            var lib = GetLibrary(GetLibraryAspect(m_editor));
            var uri = libPath.ToAbsolute(lib);
            SafeOpenUri(uri);
          }
          else if (item.TryGet(out ICode code) && code.HasUri() && code.Uri.IsAbsoluteUri)
          {
            SafeOpenUri(code.Uri);
          }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error copying library item path | {ex}");
        m_editor.Messages.Push(new Models.Message(m_msgId, GetErrorMessage(), Models.MessageKind.Error));
      }

      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      var aspect = GetLibraryAspect(m_editor);
      CanExecute = aspect.HasLibrary;
    }

    protected void SafeOpenUri(Uri uri)
    {
      // Filters registered sites to those that can open TParent and handle this URI, then takes
      // the first match.
      var store = RhinoCode.StorageSites.WhereCanOpen<TParent>().OfUri(uri).FirstOrDefault();
      if (store != null)
      {
        store.Reveal<TParent>(uri);
      }
      else
      {
        // A missing site is reported as a warning, not an exception, so the catch in Execute is
        // not reached.
        m_editor.Messages.Push(new Message(m_msgId, GetMissingStorageSiteErrorMessage(), MessageKind.Warning)); 
      }
    }
  }
}
