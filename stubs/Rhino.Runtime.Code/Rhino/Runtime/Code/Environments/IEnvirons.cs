// Stand-in for the host scripting core (Rhino.Runtime.Code): a kind of package environments (with its shared environment).

namespace Rhino.Runtime.Code.Environments;

public interface IEnvirons
{
  EnvironsIdentity Id { get; }
  IEnviron Shared { get; }
  IEnumerable<string> SearchPaths { get; }

  IEnumerable<IEnviron> QueryEnvirons();
  IEnumerable<PackageSpecDirective> GetDirectives(string directiveText);
  IEnumerable<PackageSpecDirective> GetDirectives(IEnumerable<IPackageInfo> pkgInfos);
#if NET
  /// <summary>Sets the folders the language searches for modules (environs without search paths of their own keep none).</summary>
  void SetSearchPaths(IEnumerable<string> paths) { }
#endif
}
