// Stand-in for the host scripting core (Rhino.Runtime.Code): an error of a storage site.

namespace Rhino.Runtime.Code.Storage;

public class StorageSiteException : Exception
{
  public StorageSiteException(string message, Uri uri) : base(message) { Uri = uri; }

  public Uri Uri { get; }
}
