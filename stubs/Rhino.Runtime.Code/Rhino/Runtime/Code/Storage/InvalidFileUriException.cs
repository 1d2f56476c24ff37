// Stand-in for the host scripting core (Rhino.Runtime.Code): raised when a uri given as a base is not a file uri.

namespace Rhino.Runtime.Code.Storage;

public class InvalidFileUriException : StorageException
{
  public InvalidFileUriException(Uri uri) : base($"\"{uri}\" is not a file uri") { }
}
