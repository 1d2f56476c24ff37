// Stand-in for the host scripting core (Rhino.Runtime.Code): a NuGet package specification.

namespace Rhino.Runtime.Code.Environments;

public class NuGetPackageSpec : PackageSpec
{
  public NuGetPackageSpec(string id, string version) : base(id, version) { }
}
