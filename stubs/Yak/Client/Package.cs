// Stand-in for the package manager's library (Yak, not served): a package version: name, version, description and its builds.
using System.Collections.Generic;
using System.Linq;

namespace Yak
{
  public sealed class Package
  {
    public Package(string name, string version, string description, IEnumerable<Distribution> distributions)
    {
      Name = name;
      Version = version;
      Description = description ?? string.Empty;
      Distributions = distributions?.ToArray() ?? new Distribution[0];
    }

    public string Name { get; }
    public string Version { get; }
    public string Description { get; }
    public IReadOnlyList<Distribution> Distributions { get; }

    /// <summary>True when one of its builds is for this platform.</summary>
    public bool IsCompatible() => Distributions.Any(d => d.IsCompatible());
  }
}
