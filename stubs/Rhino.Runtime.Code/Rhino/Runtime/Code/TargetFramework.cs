// Stand-in for the host scripting core (Rhino.Runtime.Code): a .NET target framework (kind and version).

namespace Rhino.Runtime.Code;

public sealed class TargetFramework : IEquatable<TargetFramework>
{
  public static TargetFramework LatestNETFramework { get; } = new TargetFramework(TargetFrameworkKind.NETFramework, 4, 8);

  /// <summary>.NET (Core) of a version.</summary>
  public static TargetFramework NETCore(int major, int minor = 0, int patch = 0) => new TargetFramework(TargetFrameworkKind.NETCore, major, minor, patch);

  public TargetFramework(TargetFrameworkKind kind, int major, int minor, int patch = 0)
  {
    Kind = kind;
    Major = major;
    Minor = minor;
    Patch = patch;
  }

  public TargetFrameworkKind Kind { get; }
  public int Major { get; }
  public int Minor { get; }
  public int Patch { get; }

  /// <summary>The target framework moniker, e.g. net48 or net8.0.</summary>
  public string GetMoniker() => Kind == TargetFrameworkKind.NETFramework ? $"net{Major}{Minor}" : $"net{Major}.{Minor}";

  public bool Equals(TargetFramework other) => other is not null && Kind == other.Kind && Major == other.Major && Minor == other.Minor && Patch == other.Patch;
  public override bool Equals(object obj) => Equals(obj as TargetFramework);
  public override int GetHashCode() => ((int)Kind * 397) ^ (Major * 31) ^ (Minor * 7) ^ Patch;
  public override string ToString() => GetMoniker();
}
