// Stand-in for the host scripting core (Rhino.Runtime.Code): the base of the storage sites that keep codes in local files: libraries,
// storages and moves of the local file system; a platform adds the prompts (Open) over its own windows.
using Rhino.Runtime.Code.Storage.Local;

namespace Rhino.Runtime.Code.Storage;

public abstract class FileStorageSite : IStorageSite
{
  public abstract StorageSiteIdentity Id { get; }

  public virtual bool IsReadOnly { get; }

  /// <summary>True when <paramref name="uri"/> is under a folder of this site; <paramref name="baseUri"/> is that folder.</summary>
  public virtual bool IsBaseOf(Uri uri, out Uri baseUri)
  {
    baseUri = null;
    return LocalStorageSite.Holds(uri);
  }

  public virtual IStorageSiteLibrary Query(Uri uri, LanguageSpec languageSpec) => LocalStorageSite.Instance.Query(uri, languageSpec);
  public IStorageSiteFastLibrary QueryFast(Uri uri) => QueryFast(uri, LanguageSpec.Any);
  public virtual IStorageSiteFastLibrary QueryFast(Uri uri, LanguageSpec languageSpec) => LocalStorageSite.Instance.QueryFast(uri, languageSpec);

  public virtual bool Exists(Uri uri) => LocalStorageSite.Instance.Exists(uri);

  /// <summary>The file storage at <paramref name="uri"/>.</summary>
  public virtual FileStorage Load(Uri uri) => new FileStorage(uri.LocalPath);

  public virtual bool Move(Uri uri, Uri newUri)
  {
    LocalStorageSite.Instance.Move(uri, newUri);
    return true;
  }

  public virtual bool Remove(Uri uri)
  {
    LocalStorageSite.Instance.Remove(uri);
    return true;
  }

  void IStorageSite.Move(Uri uri, Uri newUri) => Move(uri, newUri);
  void IStorageSite.Remove(Uri uri) => Remove(uri);

  /// <summary>True when the site can show its prompts over a <typeparamref name="TParent"/>.</summary>
  public virtual bool CanOpen<TParent>() => false;

  public abstract IStorageSiteContext Open<TParent>(TParent parent, StorageSiteTheme theme);

  public virtual void Reveal<TParent>(Uri uri) { }

  public override string ToString() => Id.ToString();
}
