// Stand-in for the host scripting core (Rhino.Runtime.Code): a storage renamed, with its new uri.

namespace Rhino.Runtime.Code.Storage;

public class StorageRenamedEventArgs : StorageChangedEventArgs
{
  public StorageRenamedEventArgs(Uri previous, Uri uri) : base(uri, StorageChangeKind.Renamed) { Previous = previous; }

  public Uri Previous { get; }
}
