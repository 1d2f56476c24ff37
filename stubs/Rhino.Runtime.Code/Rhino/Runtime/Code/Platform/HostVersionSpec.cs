// Stand-in for the host scripting core (Rhino.Runtime.Code): the host versions a build is for: a major version and
// an optional minor ("8", "8.*", "8.10", "8.9-mac"); a part below zero is not given (a major below zero: the text
// did not read as a version).
using System.Text.RegularExpressions;

namespace Rhino.Runtime.Code.Platform;

public sealed class HostVersionSpec : ISerializable
{
  static readonly Regex s_pattern = new Regex(@"^\s*(\d+)(?:\.(\d+|\*))?");

  [DataConstructor]
  HostVersionSpec() : this(-1, -1) { }

  public HostVersionSpec(int major) : this(major, -1) { }

  public HostVersionSpec(int major, int minor)
  {
    Major = major;
    Minor = minor;
  }

  /// <summary>Reads the leading "major[.minor|.*]" of <paramref name="spec"/>; what follows (an OS name) is not read.</summary>
  public HostVersionSpec(string spec) : this(-1, -1) => Parse(spec);

  public int Major { get; private set; }
  public int Minor { get; private set; }
  public bool HasMinor => Minor >= 0;

  /// <summary>Orders by major, then minor (a spec without a minor counts as minor 0).</summary>
  static int Compare(HostVersionSpec a, HostVersionSpec b)
    => a.Major != b.Major ? a.Major.CompareTo(b.Major) : Math.Max(a.Minor, 0).CompareTo(Math.Max(b.Minor, 0));
  public static bool operator >=(HostVersionSpec a, HostVersionSpec b) => Compare(a, b) >= 0;
  public static bool operator <=(HostVersionSpec a, HostVersionSpec b) => Compare(a, b) <= 0;
  public static bool operator ==(HostVersionSpec a, HostVersionSpec b) => a is null ? b is null : b is not null && a.Major == b.Major && a.Minor == b.Minor;
  public static bool operator !=(HostVersionSpec a, HostVersionSpec b) => !(a == b);
  public override bool Equals(object obj) => obj is HostVersionSpec other && this == other;
  public override int GetHashCode() => (Major, Minor).GetHashCode();

  void Parse(string spec)
  {
    var match = s_pattern.Match(spec ?? string.Empty);
    if (!match.Success || !int.TryParse(match.Groups[1].Value, out var major))
      return;
    Major = major;
    Minor = match.Groups[2].Success && int.TryParse(match.Groups[2].Value, out var minor) ? minor : -1;
  }

  public void Read(IReader reader) => Parse(reader.ReadString("version"));

  public void Write(IWriter writer) => writer.WriteString("version", ToString());

  public override string ToString() => HasMinor ? $"{Major}.{Minor}" : $"{Major}.*";
}
