// Stand-in for the host scripting core (Rhino.Runtime.Code): a storage that holds a code's text at a uri, in memory.
// Storing into the storage of a source code (e.g. a node editor's script) sets that source's text.

namespace Rhino.Runtime.Code.Storage;

public class Storage : IStorage
{
  readonly ICode m_code;
  byte[] m_data;
  DateTime m_lastWrite;

  public Storage(ICode code, Uri uri)
  {
    m_code = code;
    Uri = uri;
  }

  readonly List<StorageState> m_states = new List<StorageState>();

  public Uri Uri { get; }
  public string Title => Uri.GetName();
  public bool Events { get; set; }
  public StorageEventFilter EventsFilter { get; set; } = StorageEventFilter.All;
  public event Action<IStorage, StorageChangedEventArgs> Changed;
  public event Action<IStorage> Loaded;
  public event Action<IStorage> Stored;

  public bool Exists => true;
  public bool IsReadOnly => false;
  public bool IsDeleted => false;
  public bool IsExpired => false;
  public IEnumerable<StorageState> States => m_states.ToArray();
  public StorageState LastState => m_states.LastOrDefault();

  /// <summary>When data was last stored (UTC); default when none was.</summary>
  public DateTime GetLastWrite() => m_lastWrite;

  /// <summary>The data last stored, or else the code's text.</summary>
  public StorageState Load()
  {
    var state = new StorageState(Uri, m_data ?? Encoding.UTF8.GetBytes(m_code.Text ?? string.Empty));
    m_states.Add(state);
    Loaded?.Invoke(this);
    return state;
  }

  public void Store(StorageData data)
  {
    m_data = data.Bytes;
    if (m_code is SourceCode source)
      source.Text = StorageCharData.GetCharacters(m_data);
    m_lastWrite = DateTime.UtcNow;
    m_states.Add(new StorageState(Uri, m_data));
    Stored?.Invoke(this);
    if (Events && EventsFilter.HasFlag(StorageEventFilter.Modified)) Changed?.Invoke(this, new StorageChangedEventArgs(Uri));
  }
}
