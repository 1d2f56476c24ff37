// Stand-in for the host scripting core (Rhino.Runtime.Code): arguments of a changed storage.

namespace Rhino.Runtime.Code.Storage;

public class StorageChangedEventArgs : EventArgs
{
  public StorageChangedEventArgs(Uri uri) : this(uri, StorageChangeKind.Modified) { }

  public StorageChangedEventArgs(Uri uri, StorageChangeKind kind)
  {
    Uri = uri;
    Kind = kind;
  }

  public Uri Uri { get; }
  public StorageChangeKind Kind { get; }
}
