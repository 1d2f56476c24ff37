// Stand-in for the host scripting core (Rhino.Runtime.Code): the environments of library files (assemblies a script references by path).

namespace Rhino.Runtime.Code.Environments;

public sealed class LibraryFileEnvirons : IEnvirons
{
  public static LibraryFileEnvirons User { get; } = new LibraryFileEnvirons();

  LibraryFileEnvirons() { }

  public EnvironsIdentity Id { get; } = new EnvironsIdentity("Library Files", "rhinocode.builtin.libraryfile");
  public IEnviron Shared { get; } = new LibraryFileEnviron();
  public IEnumerable<string> SearchPaths => Array.Empty<string>();

  public IEnumerable<IEnviron> QueryEnvirons() => new[] { Shared };
  public IEnumerable<PackageSpecDirective> GetDirectives(string directiveText) => Array.Empty<PackageSpecDirective>();
  public IEnumerable<PackageSpecDirective> GetDirectives(IEnumerable<IPackageInfo> pkgInfos) => Array.Empty<PackageSpecDirective>();
}
