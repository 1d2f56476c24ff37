// Stand-in for the host scripting core (Rhino.Runtime.Code): arguments of packages added to or removed from an environment.

namespace Rhino.Runtime.Code.Environments;

public sealed class PackagesEventArgs : EventArgs
{
  public PackagesEventArgs(params IPackage[] packages) { Packages = packages; }

  public IPackage[] Packages { get; }
}
