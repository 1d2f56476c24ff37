// Stand-in for the host scripting core (Rhino.Runtime.Code): arguments of a changed storage.

namespace Rhino.Runtime.Code.Storage;

public sealed class StorageChangedEventArgs : EventArgs
{
  public StorageChangedEventArgs(Uri uri) { Uri = uri; }

  public Uri Uri { get; }
}
