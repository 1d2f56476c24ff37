// Stand-in for the host scripting core (Rhino.Runtime.Code): an installed package.

namespace Rhino.Runtime.Code.Environments;

public interface IPackage
{
  string Id { get; }
  string Version { get; }
}
