// Stand-in for the host scripting core (Rhino.Runtime.Code): the data of a storage at one moment.

namespace Rhino.Runtime.Code.Storage;

public sealed class StorageState
{
  public StorageState(Uri uri, byte[] data)
  {
    Uri = uri;
    Data = data ?? Array.Empty<byte>();
  }

  public Uri Uri { get; }
  public byte[] Data { get; }
}
