// Stand-in for the host scripting core (Rhino.Runtime.Code): arguments of a code bound to a storage.
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code;

public abstract partial class Code
{
  public sealed class CodeStorageSetEventArgs : EventArgs
  {
    public CodeStorageSetEventArgs(IStorage storage) { Storage = storage; }

    public CodeStorageSetEventArgs(IStorage storage, IStorage previous) : this(storage) { Previous = previous; }

    public IStorage Storage { get; }

    /// <summary>The storage the code had before.</summary>
    public IStorage Previous { get; }
  }
}
