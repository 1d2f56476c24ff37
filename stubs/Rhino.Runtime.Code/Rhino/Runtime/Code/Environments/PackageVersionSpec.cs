// Stand-in for the host scripting core (Rhino.Runtime.Code): the version part of a package spec ("*" for any).

namespace Rhino.Runtime.Code.Environments;

public sealed class PackageVersionSpec
{
  public static PackageVersionSpec Any { get; } = new PackageVersionSpec("*");

  public PackageVersionSpec(string version) { Value = string.IsNullOrWhiteSpace(version) ? "*" : version.Trim(); }

  public string Value { get; }

  /// <summary>"*" fits any version, "8.*" any version 8.x, other text only itself.</summary>
  public bool Matches(string version)
    => Value == "*" || string.Equals(Value, version, StringComparison.OrdinalIgnoreCase)
    || (Value.EndsWith(".*") && (version ?? string.Empty).StartsWith(Value.Substring(0, Value.Length - 1), StringComparison.OrdinalIgnoreCase));

  public override bool Equals(object obj) => obj is PackageVersionSpec other && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
  public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Value);
  public static bool operator ==(PackageVersionSpec a, PackageVersionSpec b) => a is null ? b is null : a.Equals(b);
  public static bool operator !=(PackageVersionSpec a, PackageVersionSpec b) => !(a == b);

  /// <summary>The version as a package manager writes it.</summary>
  public string ToVersionString() => Value;

  public override string ToString() => Value;
}
