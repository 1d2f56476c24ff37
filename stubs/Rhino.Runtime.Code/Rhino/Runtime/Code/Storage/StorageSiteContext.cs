// Stand-in for the host scripting core (Rhino.Runtime.Code): the base of a storage site's prompts shown over a parent control.

namespace Rhino.Runtime.Code.Storage;

/// <summary>
/// Keeps the parent given at construction for subclasses, which implement every prompt; the
/// interface's array LoadMany copies the subclass's result.
/// </summary>
public abstract class StorageSiteContext<TParent> : IStorageSiteContext
{
  protected readonly TParent m_parent;

  protected StorageSiteContext(TParent parent) { m_parent = parent; }

  public abstract IStorage Load(string prompt);
  public abstract IStorage Load(IStorageFilter filter, string prompt);
  public abstract IStorage Load(IEnumerable<IStorageFilter> filters, string prompt);
  public abstract IEnumerable<IStorage> LoadMany(string prompt);
  public abstract IEnumerable<IStorage> LoadMany(IStorageFilter filter, string prompt);
  public abstract IEnumerable<IStorage> LoadMany(IEnumerable<IStorageFilter> filters, string prompt);
  public abstract IStorage Store(string prompt, string title);
  public abstract IStorage Store(IStorageFilter filter, string prompt, string title);
  public abstract IStorage Store(IEnumerable<IStorageFilter> filters, string prompt, string title);
  public abstract Uri GetPath(string prompt);

  IStorage[] IStorageSiteContext.LoadMany(IStorageFilter filter, string prompt) => LoadMany(filter, prompt).ToArray();

  public virtual void Dispose() { }
}
