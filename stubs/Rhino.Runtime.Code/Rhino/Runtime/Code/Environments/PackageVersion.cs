// Stand-in for the host scripting core (Rhino.Runtime.Code): a package version string.

namespace Rhino.Runtime.Code.Environments;

public sealed class PackageVersion
{
  public PackageVersion(string version) { Value = version?.Trim() ?? string.Empty; }
  public PackageVersion(Version version) : this(version?.ToString()) { }

  public string Value { get; }

  public static implicit operator PackageVersion(string version) => new PackageVersion(version);

  public override string ToString() => Value;
}
