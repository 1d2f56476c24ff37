// Stand-in for the host scripting core (Rhino.Runtime.Code): the storage a code or project was given, with the one it had before.

namespace Rhino.Runtime.Code.Storage;

public class StorageSetEventArgs : EventArgs
{
  public StorageSetEventArgs(IStorage previous) { Previous = previous; }

  public IStorage Previous { get; }
}
