/*
 * Points the explorer at the folder that holds the current code. The target is the parent of the
 * current code's storage URI, resolved to the first storage site that reports serving it. Undo
 * returns the explorer to its previous site and library base, or closes it.
 */
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands;

/// <summary>
/// Command to change the explorer to the current code directory or back.
/// </summary>
public abstract class ExplorerChangeDirectoryToCurrentCodeCommand<TEditor>
  : ChangeDirectoryCommand<TEditor>
  where TEditor : IMainEditor
{
  protected ExplorerChangeDirectoryToCurrentCodeCommand()
  {
    // Always enabled; TryGetNextSite decides at run time whether there is anything to open.
    CanExecute = true;
  }

  /// <summary>
  /// No current code, no storage, no URI, no parent, or no matching site each return false, and
  /// Execute then does nothing.
  /// </summary>
  protected override bool TryGetNextSite(out IStorageSite? site, out Uri? uri)
  {
    site = null;
    uri = null;

    var codes = m_editor.Codes;
    if (codes.TryGetCurrent(out Code? src) == false)
      return false;
    if (src.HasStorage == false)
      return false;
    if (src.Storage.Uri == null)
      return false;

    var parent = src.Storage.Uri.GetParentUri();
    if (parent == null)
      return false;

    var temp = RhinoCode.StorageSites.OfUri(parent).FirstOrDefault();
    if (temp == null)
      return false;

    site = temp;
    uri = parent;

    return true;
  }

  /// <summary>
  /// A current location exists only when the explorer has both a library and a site; the library's
  /// base URI becomes the undo target.
  /// </summary>
  protected override bool TryGetCurrentSite(out IStorageSite? site, out Uri? uri)
  {
    site = null;
    uri = null;

    var explorer = m_editor.Explorer;
    if (explorer.HasLibrary == false)
      return false;
    if (explorer.Site == null)
      return false;

    site = explorer.Site;
    uri = explorer.Library.Base;

    return true;
  }

  protected override Task Open(IStorageSite site, Uri directoryUri)
  {
    return m_editor.Explorer.Open(site, directoryUri);
  }

  protected override Task Close()
  {
    return m_editor.Explorer.Close();
  }
}
