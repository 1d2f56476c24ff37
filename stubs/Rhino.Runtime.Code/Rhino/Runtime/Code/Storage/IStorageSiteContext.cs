// Stand-in for the host scripting core (Rhino.Runtime.Code): the prompts of a storage site (pick a folder, open or save a storage); a prompt the user cancels answers null.

namespace Rhino.Runtime.Code.Storage;

public interface IStorageSiteContext : IDisposable
{
  Uri GetPath(string prompt);
  IStorage Load(IStorageFilter filter, string prompt);
  IStorage Load(IEnumerable<IStorageFilter> filters, string prompt);
  IStorage[] LoadMany(IStorageFilter filter, string prompt);
  IStorage Store(IStorageFilter filter, string prompt, string name);
  IStorage Store(IEnumerable<IStorageFilter> filters, string prompt, string name);
}
