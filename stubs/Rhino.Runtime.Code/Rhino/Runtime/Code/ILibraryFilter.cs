// Stand-in for the host scripting core (Rhino.Runtime.Code): decides which folders and codes of a library are listed.

namespace Rhino.Runtime.Code;

public interface ILibraryFilter
{
}
