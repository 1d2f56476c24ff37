// Stand-in for the host scripting core (Rhino.Runtime.Code): a package version string.

namespace Rhino.Runtime.Code.Environments;

public sealed class PackageVersion
{
  public PackageVersion(string version) { Value = version?.Trim() ?? string.Empty; }

  public string Value { get; }

  public override string ToString() => Value;
}
