// Stand-in for the host scripting core (Rhino.Runtime.Code): a storage that holds a code's data in a local file.

namespace Rhino.Runtime.Code.Storage.Local;

public class FileStorage : IStorage
{
  readonly string m_path;
  readonly List<StorageState> m_states = new List<StorageState>();
  DateTime m_lastWrite;

  public FileStorage(string path)
  {
    m_path = System.IO.Path.GetFullPath(path);
    Uri = new Uri(m_path);
  }

  public Uri Uri { get; }
  public string Title => Uri.GetName();
  public bool Events { get; set; }
  public StorageEventFilter EventsFilter { get; set; } = StorageEventFilter.All;
  public event Action<IStorage, StorageChangedEventArgs> Changed;
  public event Action<IStorage> Loaded;
  public event Action<IStorage> Stored;

  public bool Exists => File.Exists(m_path);
  public bool IsReadOnly => Exists && new FileInfo(m_path).IsReadOnly;
  public bool IsDeleted => m_states.Count > 0 && !Exists;
  public bool IsExpired => Exists && m_states.Count > 0 && File.GetLastWriteTimeUtc(m_path) != m_lastWrite;
  public IEnumerable<StorageState> States => m_states.ToArray();
  public StorageState LastState => m_states.LastOrDefault();

  /// <summary>When the file was last written (UTC); default when it does not exist.</summary>
  public DateTime GetLastWrite() => Exists ? File.GetLastWriteTimeUtc(m_path) : default;

  public StorageState Load()
  {
    var state = new StorageState(Uri, File.Exists(m_path) ? File.ReadAllBytes(m_path) : Array.Empty<byte>());
    Track(state);
    Loaded?.Invoke(this);
    return state;
  }

  public void Store(StorageData data)
  {
    File.WriteAllBytes(m_path, data.Bytes);
    Track(new StorageState(Uri, data.Bytes));
    Stored?.Invoke(this);
    if (Events && EventsFilter.HasFlag(StorageEventFilter.Modified)) Changed?.Invoke(this, new StorageChangedEventArgs(Uri));
  }

  void Track(StorageState state)
  {
    m_states.Add(state);
    m_lastWrite = Exists ? File.GetLastWriteTimeUtc(m_path) : default;
  }
}
