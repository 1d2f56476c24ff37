// Stand-in for the host scripting core (Rhino.Runtime.Code): a code is added to a library that already has it.

namespace Rhino.Runtime.Code;

public class LibraryCodeExistsException : Exception
{
  public LibraryCodeExistsException(ICode code) : base($"Library already contains code @ {code?.Uri}") { Code = code; }

  public ICode Code { get; }
}
