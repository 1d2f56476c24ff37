// Stand-in for the host scripting core (Rhino.Runtime.Code): a package in the NuGet packages folder.

namespace Rhino.Runtime.Code.Environments;

public sealed class NuGetPackage : Package
{
  public NuGetPackage(string id, string version) : base(id, version) { }
}
