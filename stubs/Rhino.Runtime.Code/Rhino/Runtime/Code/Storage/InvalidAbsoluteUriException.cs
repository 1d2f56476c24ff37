// Stand-in for the host scripting core (Rhino.Runtime.Code): raised when a uri given as a base is not an absolute uri.

namespace Rhino.Runtime.Code.Storage;

public class InvalidAbsoluteUriException : StorageException
{
  public InvalidAbsoluteUriException(Uri uri) : base($"\"{uri}\" is not an absolute uri") { }
}
