// Stand-in for the host scripting core (Rhino.Runtime.Code): which changes of a storage raise events.

namespace Rhino.Runtime.Code.Storage;

[Flags]
public enum StorageEventFilter
{
  None = 0,
  Modified = 1,
  Reloaded = 2,
  Renamed = 4,
  Removed = 8,
  All = Modified | Reloaded | Renamed | Removed,
}
