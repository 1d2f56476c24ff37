// Stand-in for the host scripting core (Rhino.Runtime.Code): a package specification: id and version (id==version).

namespace Rhino.Runtime.Code.Environments;

public class PackageSpec
{
  /// <summary>How a package's version is compared with the spec's.</summary>
  public enum VersionCompareRule
  {
    Any,
    Equal,
    GreaterOrEqual,
  }

  public static string GetCompareRuleString(VersionCompareRule rule) => rule == VersionCompareRule.GreaterOrEqual ? ">=" : "==";

  /// <summary>Reads "id", "id==version" or "id&gt;=version".</summary>
  public static bool TryParseSpec(string spec, out string id, out VersionCompareRule rule, out PackageVersionSpec version)
  {
    id = null;
    rule = VersionCompareRule.Any;
    version = PackageVersionSpec.Any;
    if (string.IsNullOrWhiteSpace(spec)) return false;
    foreach (var candidate in new[] { VersionCompareRule.GreaterOrEqual, VersionCompareRule.Equal })
    {
      var at = spec.IndexOf(GetCompareRuleString(candidate), StringComparison.Ordinal);
      if (at < 0) continue;
      id = spec.Substring(0, at).Trim();
      rule = candidate;
      version = new PackageVersionSpec(spec.Substring(at + 2));
      return id.Length > 0;
    }
    id = spec.Trim();
    return true;
  }

  [Serialization.DataConstructor]
  protected PackageSpec() { Version = PackageVersionSpec.Any; }

  public PackageSpec(PackageSpec spec) : this(spec.Id, spec.Version) { CompareRule = spec.CompareRule; }

  public PackageSpec(string id, PackageVersion version, VersionCompareRule rule) : this(id, new PackageVersionSpec(version?.ToString())) { CompareRule = rule; }

  public PackageSpec(string spec)
  {
    var parts = (spec ?? string.Empty).Split(new[] { "==" }, StringSplitOptions.None);
    Id = parts[0].Trim();
    Version = new PackageVersionSpec(parts.Length > 1 ? parts[1] : null);
  }

  public PackageSpec(string id, string version) : this(id, new PackageVersionSpec(version)) { }

  public PackageSpec(string id, PackageVersionSpec version)
  {
    Id = id;
    Version = version ?? PackageVersionSpec.Any;
  }

  public string Id { get; protected set; }
  public PackageVersionSpec Version { get; protected set; }
  public VersionCompareRule CompareRule { get; protected set; } = VersionCompareRule.Equal;

  public bool Matches(IPackage package)
    => package is not null && string.Equals(Id, package.Id, StringComparison.OrdinalIgnoreCase)
    && (CompareRule == VersionCompareRule.GreaterOrEqual && System.Version.TryParse(Version.Value, out var least) && System.Version.TryParse(package.Version, out var version)
        ? version >= least
        : Version.Matches(package.Version));

  /// <summary>Whether a version (other than any) is given.</summary>
  public bool HasVersion => Version is not null && !string.IsNullOrEmpty(Version.Value) && Version.Value != "*";

  public bool Matches(PackageVersion version) => version is not null && Version.Matches(version.Value);

#if NET
  public bool Matches(IPackageInfo info)
    => info is not null && string.Equals(Id, info.Id, StringComparison.OrdinalIgnoreCase) && (info.Version is null ? !HasVersion : Matches(info.Version));
#endif

  public virtual bool Equals(PackageSpec other)
    => other is not null && string.Equals(Id, other.Id, StringComparison.OrdinalIgnoreCase) && Version == other.Version && CompareRule == other.CompareRule;

  /// <summary>The spec as written in a script's package directive.</summary>
  public virtual string ToPackageSpecString() => Version.Value == "*" ? Id : $"{Id}{GetCompareRuleString(CompareRule)}{Version}";

  /// <summary>The spec as the package manager takes it.</summary>
  public virtual string ToPackageString() => ToPackageSpecString();

  public virtual void Read(Serialization.IReader reader)
  {
    if (reader.TryReadString("spec", out string spec) && TryParseSpec(spec, out var id, out var rule, out var version))
    {
      Id = id;
      CompareRule = rule;
      Version = version;
    }
  }

  public virtual void Write(Serialization.IWriter writer) => writer.WriteString("spec", ToPackageSpecString());

  public virtual bool TryGetPath(out string path)
  {
    path = null;
    return false;
  }

  public virtual bool TryResolvePath(IPathResolver resolver, out PackageSpec resolvedSpec)
  {
    resolvedSpec = null;
    return false;
  }

  public override string ToString() => Version.Value == "*" ? Id : $"{Id}=={Version}";
}
