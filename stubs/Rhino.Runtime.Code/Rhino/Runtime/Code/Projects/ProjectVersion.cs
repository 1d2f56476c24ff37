// Stand-in for the host scripting core (Rhino.Runtime.Code): the version of a project: major.minor.patch, a pre-release label and a build number ("1.2.3-beta+45"); a part below zero is not set.

namespace Rhino.Runtime.Code.Projects;

public sealed class ProjectVersion : IEquatable<ProjectVersion>, ISerializable
{
  static readonly System.Text.RegularExpressions.Regex s_pattern =
    new System.Text.RegularExpressions.Regex(@"^\s*(\d+)\.(\d+)(?:\.(\d+))?(?:-([0-9A-Za-z.-]+))?(?:\+(\d+))?\s*$");

  public static ProjectVersion Zero { get; } = new ProjectVersion(0, 0, 0, string.Empty);
  public static ProjectVersion Default { get; } = new ProjectVersion(0, 1, 0, string.Empty);

  [DataConstructor]
  ProjectVersion() : this(0, 1) { }

  public ProjectVersion(int major, int minor) : this(major, minor, -1, string.Empty) { }

  public ProjectVersion(int major, int minor, int patch, string preRelease) : this(major, minor, patch, preRelease, -1) { }

  public ProjectVersion(int major, int minor, int patch, string preRelease, int build)
  {
    Major = major;
    Minor = minor;
    Patch = patch;
    PreRelease = preRelease ?? string.Empty;
    Build = build;
  }

  /// <summary>Reads "major.minor[.patch][-prerelease][+build]"; throws <see cref="FormatException"/> on other text.</summary>
  public ProjectVersion(string version) : this(0, 0) => Parse(version);

  public int Major { get; private set; }
  public int Minor { get; private set; }
  public int Patch { get; private set; }
  public string PreRelease { get; private set; }
  public int Build { get; private set; }
  public bool HasBuild => Build >= 0;

  void Parse(string version)
  {
    var match = s_pattern.Match(version ?? string.Empty);
    if (!match.Success)
      throw new FormatException($"\"{version}\" is not a version (major.minor[.patch][-prerelease][+build])");
    Major = int.Parse(match.Groups[1].Value);
    Minor = int.Parse(match.Groups[2].Value);
    Patch = match.Groups[3].Success ? int.Parse(match.Groups[3].Value) : -1;
    PreRelease = match.Groups[4].Value;
    Build = match.Groups[5].Success ? int.Parse(match.Groups[5].Value) : -1;
  }

  public ProjectVersion WithNoBuild() => new ProjectVersion(Major, Minor, Patch, PreRelease);

  /// <summary>The version as an assembly version (major.minor.patch.build; a part not set is 0).</summary>
  public Version ToVersion() => new Version(Major, Minor, Math.Max(Patch, 0), Math.Max(Build, 0));

  public void Read(IReader reader) => Parse(reader.ReadString("version"));

  public void Write(IWriter writer) => writer.WriteString("version", ToString());

  public bool HasPatch => Patch >= 0;
  public bool HasPreRelease => !string.IsNullOrEmpty(PreRelease);

  public ProjectVersion WithMajor(int major) => new ProjectVersion(major, Minor, Patch, PreRelease);
  public ProjectVersion WithMinor(int minor) => new ProjectVersion(Major, minor, Patch, PreRelease);
  public ProjectVersion WithPatch(int patch) => new ProjectVersion(Major, Minor, patch, PreRelease);
  public ProjectVersion WithPreRelease(string preRelease) => new ProjectVersion(Major, Minor, Patch, preRelease);
  public ProjectVersion WithFullRelease() => new ProjectVersion(Major, Minor, Patch, string.Empty);

  public bool Equals(ProjectVersion other)
    => other is not null && Major == other.Major && Minor == other.Minor && Patch == other.Patch && PreRelease == other.PreRelease && Build == other.Build;
  public override bool Equals(object obj) => Equals(obj as ProjectVersion);
  public override int GetHashCode() => (Major, Minor, Patch, PreRelease).GetHashCode();

  /// <summary>The version as a package version ("1.2.3-beta").</summary>
  public static implicit operator Rhino.Runtime.Code.Environments.PackageVersion(ProjectVersion version)
    => version is null ? null : new Rhino.Runtime.Code.Environments.PackageVersion(version.ToString());

  /// <summary>The version as a package version spec ("1.2.3-beta+45").</summary>
  public static implicit operator Rhino.Runtime.Code.Environments.PackageVersionSpec(ProjectVersion version)
    => version is null ? null : new Rhino.Runtime.Code.Environments.PackageVersionSpec(version.ToString());

  public override string ToString()
  {
    var text = HasPatch ? $"{Major}.{Minor}.{Patch}" : $"{Major}.{Minor}";
    text = HasPreRelease ? $"{text}-{PreRelease}" : text;
    return HasBuild ? $"{text}+{Build}" : text;
  }
}
