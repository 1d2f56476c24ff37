// Stand-in for the host scripting core (Rhino.Runtime.Code): the version part of a package spec ("*" for any).

namespace Rhino.Runtime.Code.Environments;

public sealed class PackageVersionSpec
{
  public static PackageVersionSpec Any { get; } = new PackageVersionSpec("*");

  public PackageVersionSpec(string version) { Value = string.IsNullOrWhiteSpace(version) ? "*" : version.Trim(); }

  public string Value { get; }

  public bool Matches(string version) => Value == "*" || string.Equals(Value, version, StringComparison.OrdinalIgnoreCase);

  public override string ToString() => Value;
}
