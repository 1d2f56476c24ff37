// Stand-in for the host scripting core (Rhino.Runtime.Code): a library has no code of the given id.

namespace Rhino.Runtime.Code;

public class LibraryCodeMissingException : Exception
{
  public LibraryCodeMissingException(Guid id) : base($"Library does not contain code {id}") { Id = id; }

  public Guid Id { get; }
}
