// Stand-in for the host scripting core (Rhino.Runtime.Code): the version of a project: major.minor.patch and a pre-release label; a part below zero is not set.

namespace Rhino.Runtime.Code.Projects;

public sealed class ProjectVersion : IEquatable<ProjectVersion>
{
  public static ProjectVersion Zero { get; } = new ProjectVersion(0, 0, 0, string.Empty);
  public static ProjectVersion Default { get; } = new ProjectVersion(0, 1, 0, string.Empty);

  public ProjectVersion(int major, int minor, int patch, string preRelease)
  {
    Major = major;
    Minor = minor;
    Patch = patch;
    PreRelease = preRelease ?? string.Empty;
  }

  public int Major { get; }
  public int Minor { get; }
  public int Patch { get; }
  public string PreRelease { get; }

  public bool HasPatch => Patch >= 0;
  public bool HasPreRelease => !string.IsNullOrEmpty(PreRelease);

  public ProjectVersion WithMajor(int major) => new ProjectVersion(major, Minor, Patch, PreRelease);
  public ProjectVersion WithMinor(int minor) => new ProjectVersion(Major, minor, Patch, PreRelease);
  public ProjectVersion WithPatch(int patch) => new ProjectVersion(Major, Minor, patch, PreRelease);
  public ProjectVersion WithPreRelease(string preRelease) => new ProjectVersion(Major, Minor, Patch, preRelease);
  public ProjectVersion WithFullRelease() => new ProjectVersion(Major, Minor, Patch, string.Empty);

  public bool Equals(ProjectVersion other)
    => other is not null && Major == other.Major && Minor == other.Minor && Patch == other.Patch && PreRelease == other.PreRelease;
  public override bool Equals(object obj) => Equals(obj as ProjectVersion);
  public override int GetHashCode() => (Major, Minor, Patch, PreRelease).GetHashCode();

  /// <summary>The version as a package version ("1.2.3-beta").</summary>
  public static implicit operator Rhino.Runtime.Code.Environments.PackageVersion(ProjectVersion version)
    => version is null ? null : new Rhino.Runtime.Code.Environments.PackageVersion(version.ToString());

  public override string ToString()
  {
    var text = HasPatch ? $"{Major}.{Minor}.{Patch}" : $"{Major}.{Minor}";
    return HasPreRelease ? $"{text}-{PreRelease}" : text;
  }
}
