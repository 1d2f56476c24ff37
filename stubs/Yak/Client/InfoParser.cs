// Stand-in for the package manager's library (Yak, not served): the versions of a package, as its info lists them.
using System.Collections.Generic;
using System.Linq;

namespace Yak
{
  public sealed class InfoParser
  {
    public InfoParser(Package package) { Versions = new PackageVersions(new[] { package }); }
    public PackageVersions Versions { get; }
  }

  public sealed class PackageVersions
  {
    readonly Package[] m_packages;
    public PackageVersions(IEnumerable<Package> packages) { m_packages = packages.ToArray(); }

    /// <summary>The package of the highest version.</summary>
    public bool TryGetLatest(out Package package)
    {
      package = m_packages.OrderBy(p => Helpers.VersionNumber.TryParse(p.Version, out var v) ? v : null).LastOrDefault();
      return package is not null;
    }
  }
}
