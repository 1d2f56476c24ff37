// Stand-in for the host scripting core (Rhino.Runtime.Code): a place codes are stored (files, a server...): its libraries, its storages, and the prompts that pick them.

namespace Rhino.Runtime.Code.Storage;

public interface IStorageSite
{
  StorageSiteIdentity Id { get; }

  IStorageSiteLibrary Query(Uri uri, LanguageSpec spec);
  IStorageSiteFastLibrary QueryFast(Uri uri);
  IStorageSiteFastLibrary QueryFast(Uri uri, LanguageSpec spec);

  bool Exists(Uri uri);
  void Move(Uri uri, Uri newUri);
  void Remove(Uri uri);

  /// <summary>Shows the storage in the platform's file browser.</summary>
  void Reveal<TParent>(Uri uri);

  /// <summary>The prompts of the site, shown over <paramref name="parent"/>.</summary>
  IStorageSiteContext Open<TParent>(TParent parent, StorageSiteTheme theme);
}
