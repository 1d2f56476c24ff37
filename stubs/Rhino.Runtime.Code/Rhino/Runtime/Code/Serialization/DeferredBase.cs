// Stand-in for the host scripting core (Rhino.Runtime.Code): keeps a reader for an object that reads its state later.

namespace Rhino.Runtime.Code.Serialization;

public abstract class DeferredBase<T>
{
}
