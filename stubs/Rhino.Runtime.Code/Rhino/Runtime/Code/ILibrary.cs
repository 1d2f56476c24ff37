// Stand-in for the host scripting core (Rhino.Runtime.Code): a library of codes under a base location.

namespace Rhino.Runtime.Code;

public interface ILibrary
{
  Uri Base { get; }
  IEnumerable<ICode> GetCodes();
}
