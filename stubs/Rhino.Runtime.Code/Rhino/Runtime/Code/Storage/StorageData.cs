// Stand-in for the host scripting core (Rhino.Runtime.Code): data to store.

namespace Rhino.Runtime.Code.Storage;

public class StorageData
{
  public static StorageData Empty { get; } = new StorageData(Array.Empty<byte>());

  public StorageData(byte[] bytes) { Bytes = bytes ?? Array.Empty<byte>(); }

  public byte[] Bytes { get; }
}
