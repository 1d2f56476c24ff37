/*
 * A Python package with an id and version, adding nothing to PythonPackage.
 */
using Rhino.Runtime.Code.Environments;

namespace Rhino.Runtime.Code.Languages.IronPython2
{
  public class IronPythonPackage : PythonPackage
  {
    public IronPythonPackage(string id, string version) : base(id, version)
    {
    }
  }
}
