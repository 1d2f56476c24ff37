/*
 * Points the explorer at the folder that holds the current code. The next destination is the
 * parent of the current code's storage URI, paired with the first registered storage site that
 * matches that URI. Open, Close and the recents aspect are routed to the editor's explorer, and
 * the current destination is the explorer's site together with its library base.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Storage;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ExplorerChangeDirectoryToCurrentCodeCommand<
    TEditor, TParent> :
    ChangeDirectoryCommand<TEditor, TParent>
    where TEditor:IMainEditor
  {
    protected ExplorerChangeDirectoryToCurrentCodeCommand()
    {
      CanExecute = true;
    }

    #region Methods

    protected override Task Open(IStorageSite site, System.Uri uri)
    {
      return m_editor.Explorer.Open(site, uri);
    }
    protected override Task Close()
    {
      return m_editor.Explorer.Close();
    }

    protected override IRecentPathsAspect GetRecentsAspect()
    {
      return m_editor.Recents.Explorers;
    }

    protected override Task<Destination> TryGetNextDest(
      TParent parent, CancellationToken token)
    {
      // Gives Destination.None when there is no current code, the code has no storage, its URI or
      // parent is null, or no site matches.
      if (m_editor.Codes.TryGetCurrent(out Code code)
          && code.HasStorage)
      {
        var uri = code.Storage.Uri?.GetParentUri();
        if (uri != null)
        {
          var site = RhinoCode.StorageSites.OfUri(uri).FirstOrDefault();
          if (site != null)
            return Task.FromResult(new Destination(site, uri));
        }
      }
      return Task.FromResult(Destination.None);
    }
    protected override bool TryGetCurrentDest(out Destination dest)
    {
      dest = null;
      if (m_editor.Explorer.HasLibrary &&
          m_editor.Explorer.Site != null)
      {
        dest = new Destination(
          m_editor.Explorer.Site,
          m_editor.Explorer.Library.Base);
        return true;
      }
      return false;
    }
    #endregion
  }
}
