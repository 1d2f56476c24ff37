// Stand-in for the host scripting core (Rhino.Runtime.Code): how a code stands against its storage. The values are ordered: from Stored on, the code is in a storage that exists.

namespace Rhino.Runtime.Code.Storage;

public enum StorageStatus
{
  Unknown,
  None,
  NoStorage,
  NonExistent,
  Deleted,
  /// <summary>Stored, and the code's text differs from the storage.</summary>
  Stored,
  /// <summary>Stored, and the code's text differs from the storage but is staged.</summary>
  Staged,
  /// <summary>The storage holds the code's text.</summary>
  UpToDate,
  /// <summary>The storage was changed outside since it was loaded.</summary>
  Expired,
  ReadOnly,
}
