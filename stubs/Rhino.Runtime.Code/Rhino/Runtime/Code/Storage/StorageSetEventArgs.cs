// Stand-in for the host scripting core (Rhino.Runtime.Code): the storage a code or project was given.

namespace Rhino.Runtime.Code.Storage;

public class StorageSetEventArgs : EventArgs
{
}
