// Stand-in for the host scripting core (Rhino.Runtime.Code): the data of a storage at one moment.

namespace Rhino.Runtime.Code.Storage;

public sealed class StorageState
{
  public StorageState(Uri uri, byte[] data) : this(uri, data, DateTime.UtcNow) { }

  /// <summary>The data <paramref name="data"/> at <paramref name="uri"/>, as of the storage event <paramref name="kind"/>.</summary>
  public StorageState(Uri uri, StorageData data, StorageEvent kind) : this(uri, data?.Bytes) { Event = kind; }

  /// <summary>The state of a storage that holds nothing yet.</summary>
  public static StorageState Init(Uri uri) => new StorageState(uri, StorageData.Empty, StorageEvent.Init);

  /// <summary>What made this state.</summary>
  public StorageEvent Event { get; }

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
