// Stand-in for the host scripting core (Rhino.Runtime.Code): information about an available package.

namespace Rhino.Runtime.Code.Environments;

public interface IPackageInfo
{
  string Id { get; }
  string Description { get; }
#if NET
  /// <summary>The version of the package (none for a library file).</summary>
  PackageVersion Version => null;
#endif
  PackageAvailability Availability { get; }
}
