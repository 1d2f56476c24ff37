// Stand-in for the host scripting core (Rhino.Runtime.Code): a filter of the storages a prompt offers (e.g. by file extension).

namespace Rhino.Runtime.Code.Storage;

public interface IStorageFilter
{
  string Description { get; }
  bool Passes(Uri uri);
#if NET
  /// <summary>True for a filter of storages that are opened only (a save prompt leaves it out).</summary>
  bool IsReadOnly => false;
#endif
}
