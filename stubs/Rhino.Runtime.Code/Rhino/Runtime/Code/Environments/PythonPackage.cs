// Stand-in for the host scripting core (Rhino.Runtime.Code): an installed python package.

namespace Rhino.Runtime.Code.Environments;

public abstract class PythonPackage : Package
{
  protected PythonPackage(string id, string version) : base(id, version) { }
}
