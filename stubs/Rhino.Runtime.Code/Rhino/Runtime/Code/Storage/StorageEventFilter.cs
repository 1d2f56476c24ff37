// Stand-in for the host scripting core (Rhino.Runtime.Code): decides which storage changes raise events.

namespace Rhino.Runtime.Code.Storage;

public class StorageEventFilter
{
}
