// Stand-in for the host scripting core (Rhino.Runtime.Code): the storage site of the local file system: its folders are libraries of the files in them. Plain stand-in for the prompts: there is no UI here, so every prompt answers as cancelled (null) and Reveal shows nothing.

namespace Rhino.Runtime.Code.Storage.Local;

public sealed class LocalStorageSite : IStorageSite
{
  public static LocalStorageSite Instance { get; } = new LocalStorageSite();

  LocalStorageSite() { }

  public StorageSiteIdentity Id { get; } = new StorageSiteIdentity("rhinocode.storage.local");

  /// <summary>The site holds file uris.</summary>
  public static bool Holds(Uri uri) => uri is not null && uri.IsAbsoluteUri && uri.IsFile;

  public IStorageSiteLibrary Query(Uri uri, LanguageSpec spec) => new LocalLibrary(uri, spec);
  public IStorageSiteFastLibrary QueryFast(Uri uri) => new LocalLibrary(uri, LanguageSpec.Any);
  public IStorageSiteFastLibrary QueryFast(Uri uri, LanguageSpec spec) => new LocalLibrary(uri, spec);

  public bool Exists(Uri uri) => Holds(uri) && (File.Exists(uri.LocalPath) || Directory.Exists(uri.LocalPath));

  public void Move(Uri uri, Uri newUri)
  {
    if (Directory.Exists(uri.LocalPath)) Directory.Move(uri.LocalPath, newUri.LocalPath);
    else File.Move(uri.LocalPath, newUri.LocalPath);
  }

  public void Remove(Uri uri)
  {
    if (Directory.Exists(uri.LocalPath)) Directory.Delete(uri.LocalPath, true);
    else if (File.Exists(uri.LocalPath)) File.Delete(uri.LocalPath);
  }

  public void Reveal<TParent>(Uri uri) { }

  public IStorageSiteContext Open<TParent>(TParent parent, StorageSiteTheme theme) => new NoPromptContext();

  sealed class NoPromptContext : IStorageSiteContext
  {
    public Uri GetPath(string prompt) => null;
    public IStorage Load(IStorageFilter filter, string prompt) => null;
    public IStorage Load(IEnumerable<IStorageFilter> filters, string prompt) => null;
    public IStorage[] LoadMany(IStorageFilter filter, string prompt) => Array.Empty<IStorage>();
    public IStorage Store(IStorageFilter filter, string prompt, string name) => null;
    public IStorage Store(IEnumerable<IStorageFilter> filters, string prompt, string name) => null;
    public void Dispose() { }
  }
}
