// Stand-in for the host scripting core (Rhino.Runtime.Code): resolves relative paths.

namespace Rhino.Runtime.Code.Execution;

public interface IPathResolver
{
  bool TryGet(string path, out string resolvedPath);
}
