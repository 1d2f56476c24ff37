// Stand-in for the host scripting core (Rhino.Runtime.Code): arguments of a code bound to a storage.
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code;

public sealed class CodeStorageSetEventArgs : EventArgs
{
  public CodeStorageSetEventArgs(IStorage storage) { Storage = storage; }

  public IStorage Storage { get; }
}
