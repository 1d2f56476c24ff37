// Stand-in for the host scripting core (Rhino.Runtime.Code): how a code stands against its storage.

namespace Rhino.Runtime.Code.Storage;

public enum StorageStatus
{
  Unknown,
  None,
  NoStorage,
  NonExistent,
  Stored,
  Staged,
  UpToDate,
  Deleted,
}
