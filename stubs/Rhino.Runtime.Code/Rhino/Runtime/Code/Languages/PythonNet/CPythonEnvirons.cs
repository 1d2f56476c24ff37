// Stand-in for the host scripting core (Rhino.Runtime.Code): the package environments of the Python 3 language. No package
// environment (virtual environments, package installs) is served here: it keeps the folders the language's scripts search for
// modules, which its codes put on the module search path when they run.
using Rhino.Runtime.Code.Environments;

namespace Rhino.Runtime.Code.Languages.PythonNet;

public sealed class CPythonEnvirons : IEnvirons
{
  string[] m_searchPaths = Array.Empty<string>();

  public EnvironsIdentity Id { get; } = new EnvironsIdentity("Python 3", "rhinocode.builtin.cpython");
  public IEnviron Shared => null;
  public IEnumerable<string> SearchPaths => m_searchPaths;

  public void SetSearchPaths(IEnumerable<string> paths) => m_searchPaths = paths.ToArray();

  public IEnumerable<IEnviron> QueryEnvirons() => Array.Empty<IEnviron>();
  public IEnumerable<PackageSpecDirective> GetDirectives(string directiveText) => Array.Empty<PackageSpecDirective>();
  public IEnumerable<PackageSpecDirective> GetDirectives(IEnumerable<IPackageInfo> pkgInfos) => Array.Empty<PackageSpecDirective>();
}
