// Stand-in for the host scripting core (Rhino.Runtime.Code): the local file system as a console program uses it:
// files and folders as the local site has them; its prompts read a path typed at the console.

namespace Rhino.Runtime.Code.Storage.Local;

public sealed class ConsoleFileStorageSite : IStorageSite
{
  public StorageSiteIdentity Id { get; } = new StorageSiteIdentity("rhinocode.storage.console");

  public IStorageSiteLibrary Query(Uri uri, LanguageSpec spec) => LocalStorageSite.Instance.Query(uri, spec);
  public IStorageSiteFastLibrary QueryFast(Uri uri) => LocalStorageSite.Instance.QueryFast(uri);
  public IStorageSiteFastLibrary QueryFast(Uri uri, LanguageSpec spec) => LocalStorageSite.Instance.QueryFast(uri, spec);
  public bool Exists(Uri uri) => LocalStorageSite.Instance.Exists(uri);
  public void Move(Uri uri, Uri newUri) => LocalStorageSite.Instance.Move(uri, newUri);
  public void Remove(Uri uri) => LocalStorageSite.Instance.Remove(uri);
  public void Reveal<TParent>(Uri uri) => Console.WriteLine(uri.ToPath());

  public IStorageSiteContext Open<TParent>(TParent parent, StorageSiteTheme theme) => new Prompts();

  /// <summary>Each prompt reads a path; an empty line (or the end of input) cancels it.</summary>
  sealed class Prompts : IStorageSiteContext
  {
    public Uri GetPath(string prompt)
    {
      Console.Write(prompt + ": ");
      var line = Console.ReadLine();
      return string.IsNullOrWhiteSpace(line) ? null : System.IO.Path.GetFullPath(line.Trim()).ToUri();
    }

    public IStorage Load(IStorageFilter filter, string prompt) => Load(new[] { filter }, prompt);
    public IStorage Load(IEnumerable<IStorageFilter> filters, string prompt)
      => GetPath(prompt) is { } uri && filters.Any(f => f.Passes(uri)) && File.Exists(uri.LocalPath) ? uri.GetStorage() : null;
    public IStorage[] LoadMany(IStorageFilter filter, string prompt) => Load(filter, prompt) is { } storage ? new[] { storage } : Array.Empty<IStorage>();
    public IStorage Store(IStorageFilter filter, string prompt, string name) => Store(new[] { filter }, prompt, name);
    public IStorage Store(IEnumerable<IStorageFilter> filters, string prompt, string name)
      => GetPath(prompt) is { } uri && filters.Any(f => f.Passes(uri)) ? uri.GetStorage() : null;
    public void Dispose() { }
  }
}
