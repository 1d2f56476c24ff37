// Stand-in for the host scripting core (Rhino.Runtime.Code): what a stored object is given when it writes itself to a storage.

namespace Rhino.Runtime.Code.Storage;

public sealed class StorableSerializerContext
{
}
