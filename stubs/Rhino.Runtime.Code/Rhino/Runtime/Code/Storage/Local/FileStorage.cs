// Stand-in for the host scripting core (Rhino.Runtime.Code): a storage in a local file.

namespace Rhino.Runtime.Code.Storage.Local;

public sealed class FileStorage : IStorage
{
  readonly string m_path;

  public FileStorage(string path)
  {
    m_path = System.IO.Path.GetFullPath(path);
    Uri = new Uri(m_path);
  }

  public Uri Uri { get; }
  public bool Events { get; set; }
  public event EventHandler<StorageChangedEventArgs> Changed;

  public StorageState Load() => new StorageState(Uri, File.Exists(m_path) ? File.ReadAllBytes(m_path) : Array.Empty<byte>());

  public void Store(StorageData data)
  {
    File.WriteAllBytes(m_path, data.Bytes);
    if (Events) Changed?.Invoke(this, new StorageChangedEventArgs(Uri));
  }
}
