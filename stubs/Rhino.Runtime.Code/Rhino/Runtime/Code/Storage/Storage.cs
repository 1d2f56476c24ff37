// Stand-in for the host scripting core (Rhino.Runtime.Code): a storage that holds a code's text at a uri, in memory.

namespace Rhino.Runtime.Code.Storage;

public class Storage : IStorage
{
  readonly ICode m_code;
  byte[] m_data;

  public Storage(ICode code, Uri uri)
  {
    m_code = code;
    Uri = uri;
  }

  public Uri Uri { get; }
  public bool Events { get; set; }
  public event EventHandler<StorageChangedEventArgs> Changed;

  /// <summary>The data last stored, or else the code's text.</summary>
  public StorageState Load() => new StorageState(Uri, m_data ?? Encoding.UTF8.GetBytes(m_code.Text ?? string.Empty));

  public void Store(StorageData data)
  {
    m_data = data.Bytes;
    if (Events) Changed?.Invoke(this, new StorageChangedEventArgs(Uri));
  }
}
