// Stand-in for the host scripting core (Rhino.Runtime.Code): a connection to the package source of an environment: finds installed and available packages.

namespace Rhino.Runtime.Code.Environments;

public interface IEnvironConnection : IDisposable
{
  /// <summary>The source is on the web.</summary>
  bool RequiresWeb { get; }

  IEnumerable<IPackageInfo> QueryLocal(CancellationToken token);
  IEnumerable<IPackageInfo> QueryLocal(IEnumerable<PackageSpec> specs, CancellationToken token);
  IEnumerable<IPackageInfo> Query(IEnumerable<PackageSpec> specs, EnvironQueryOptions options, CancellationToken token);
}
