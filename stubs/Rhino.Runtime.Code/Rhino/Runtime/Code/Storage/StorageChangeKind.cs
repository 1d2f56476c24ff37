// Stand-in for the host scripting core (Rhino.Runtime.Code): what changed in a storage.

namespace Rhino.Runtime.Code.Storage;

public enum StorageChangeKind
{
  /// <summary>The data was changed.</summary>
  Modified,
  /// <summary>The data was read again (e.g. after a change outside).</summary>
  Reloaded,
  /// <summary>The storage was renamed.</summary>
  Renamed,
  /// <summary>The storage (or a child) was removed.</summary>
  Removed,
  /// <summary>A child storage was created.</summary>
  Create,
  /// <summary>A child storage was moved to another folder.</summary>
  Move,
  /// <summary>A child storage was moved in from another folder.</summary>
  Rebase,
}
