/*
 * Changes the directory of a site library aspect that the subclass picks through
 * GetSiteLibraryAspect. Opening, closing and the current-location lookup all go to that aspect,
 * and the current location is its site plus its library base. Execute wraps the base call, logging
 * failures and pushing an error message.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands;

/// <summary>
/// Command to change a site aspect directory.
/// </summary>
public abstract class SiteChangeDirectoryCommand<TEditor, TParent>
  : ChangeDirectoryCommand<TEditor, TParent>
  where TEditor : IEditor
{
  /// <summary>
  /// This is called again on each Open, Close and lookup rather than being cached here.
  /// </summary>
  protected abstract ISiteAspect GetSiteLibraryAspect(TEditor editor);

  protected SiteChangeDirectoryCommand()
  {
    CanExecute = true;
  }

  public override async Task Execute(TParent parent, CancellationToken token)
  {
    try
    {
      await base.Execute(parent, token);
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error changing site directory | {ex}");
      m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }
  }

  protected override Task Open(IStorageSite site, Uri directoryUri)
  {
    return GetSiteLibraryAspect(m_editor).Open(site, directoryUri);
  }

  protected override Task Close()
  {
    return GetSiteLibraryAspect(m_editor).Close();
  }

  protected override bool TryGetCurrentSite(out IStorageSite? site, out Uri? uri)
  {
    site = null;
    uri = null;

    var aspect = GetSiteLibraryAspect(m_editor);
    if (aspect.HasLibrary == false)
      return false;
    if (aspect.Site == null)
      return false;

    site = aspect.Site;
    uri = aspect.Library.Base;

    return true;
  }
}
