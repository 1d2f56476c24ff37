// Stand-in for the host scripting core (Rhino.Runtime.Code): the data of a storage at one moment.

namespace Rhino.Runtime.Code.Storage;

public sealed class StorageState
{
  public StorageState(Uri uri, byte[] data) : this(uri, data, DateTime.UtcNow) { }

  public StorageState(Uri uri, byte[] data, DateTime timeStamp)
  {
    Uri = uri;
    Data = data ?? Array.Empty<byte>();
    TimeStamp = timeStamp;
  }

  public Uri Uri { get; }
  public byte[] Data { get; }

  /// <summary>When the data was loaded or stored.</summary>
  public DateTime TimeStamp { get; }
}
