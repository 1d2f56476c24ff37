// Stand-in for the host scripting core (Rhino.Runtime.Code): the environment of library files; the files are used where they are, so it is always ready and installs nothing.

namespace Rhino.Runtime.Code.Environments;

public sealed class LibraryFileEnviron : Environ<IPackage, object>
{
  public override string Id => "libraryfile";
  public override PackageSiteState SiteState => PackageSiteState.Ready;
}
