// Stand-in for the host scripting core (Rhino.Runtime.Code): data read from a storage is not of the kind expected.

namespace Rhino.Runtime.Code.Storage;

public class StorageException : Exception
{
  public StorageException(string message) : base(message) { }
}
