// Stand-in for the host scripting core (Rhino.Runtime.Code): keeps a reader for an object that reads its state later, when it is needed.

namespace Rhino.Runtime.Code.Serialization;

public class DeferredReaderAsync : DeferredBase<IDeferredAsync>
{
}
