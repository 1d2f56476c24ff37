// Stand-in for the host scripting core (Rhino.Runtime.Code): the site of scripts served over http to the host's console. Plain
// stand-in: web access answers no here, so it holds nothing and shows no prompts.

namespace Rhino.Runtime.Code.Storage.Remote;

public sealed class ConsoleHttpStorageSite : IStorageSite
{
  public ConsoleHttpStorageSite(Platform.Host host) { Host = host; }

  public Platform.Host Host { get; }
  public StorageSiteIdentity Id { get; } = new StorageSiteIdentity("Console Http", "rhinocode.storage.http");

  public IStorageSiteLibrary Query(Uri uri, LanguageSpec spec) => null;
  public IStorageSiteFastLibrary QueryFast(Uri uri) => null;
  public IStorageSiteFastLibrary QueryFast(Uri uri, LanguageSpec spec) => null;
  public bool Exists(Uri uri) => false;
  public void Move(Uri uri, Uri newUri) => throw new NotSupportedException();
  public void Remove(Uri uri) => throw new NotSupportedException();
  public void Reveal<TParent>(Uri uri) { }
  public IStorageSiteContext Open<TParent>(TParent parent, StorageSiteTheme theme) => null;
}
