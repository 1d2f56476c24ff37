using System;
using System.Text.RegularExpressions;

namespace Yak.Helpers
{
  /// <summary>
  /// A SemVer 2.0 version number (major.minor.patch[-prerelease][+build]). A missing minor or patch
  /// part reads as zero.
  /// </summary>
  public class SemanticVersion : IComparable<SemanticVersion>
  {
    private static readonly Regex _pattern = new Regex(@"^(0|[1-9]\d*)(?:\.(0|[1-9]\d*))?(?:\.(0|[1-9]\d*))?(?:-([0-9A-Za-z-]+(?:\.[0-9A-Za-z-]+)*))?(?:\+([0-9A-Za-z-]+(?:\.[0-9A-Za-z-]+)*))?$");

    private readonly string _string;

    public SemanticVersion(int major, int minor, int patch, string prerelease, string build)
      : this(major, minor, patch, prerelease, build, null)
    {
    }

    private SemanticVersion(int major, int minor, int patch, string prerelease, string build, string text)
    {
      Major = major;
      Minor = minor;
      Patch = patch;
      Prerelease = prerelease ?? "";
      Build = build ?? "";
      _string = text ?? ToNormalisedString() + (Build.Length > 0 ? "+" + Build : "");
    }

    public int Major { get; }
    public int Minor { get; }
    public int Patch { get; }
    public string Prerelease { get; }
    public string Build { get; }

    public static bool TryParse(string text, out SemanticVersion version)
    {
      version = null;
      var match = _pattern.Match(text ?? "");
      if (!match.Success)
        return false;
      if (!int.TryParse(match.Groups[1].Value, out int major)
        || !int.TryParse(match.Groups[2].Success ? match.Groups[2].Value : "0", out int minor)
        || !int.TryParse(match.Groups[3].Success ? match.Groups[3].Value : "0", out int patch))
        return false;
      version = new SemanticVersion(major, minor, patch, match.Groups[4].Value, match.Groups[5].Value, text);
      return true;
    }

    /// <summary>
    /// The text as it was parsed.
    /// </summary>
    public override string ToString()
    {
      return _string;
    }

    /// <summary>
    /// All three numbers and the prerelease label; build metadata is left out, as it plays no part in
    /// ordering.
    /// </summary>
    public string ToNormalisedString()
    {
      var text = string.Format("{0}.{1}.{2}", Major, Minor, Patch);
      return Prerelease.Length > 0 ? text + "-" + Prerelease : text;
    }

    /// <summary>
    /// SemVer precedence: the numbers, then a release above any of its prereleases, then the
    /// prerelease labels part by part (numeric parts by value and below text parts; more parts rank
    /// higher). Build metadata is ignored.
    /// </summary>
    public int CompareTo(SemanticVersion other)
    {
      int rc = Major.CompareTo(other.Major);
      if (rc == 0) rc = Minor.CompareTo(other.Minor);
      if (rc == 0) rc = Patch.CompareTo(other.Patch);
      if (rc != 0 || Prerelease == other.Prerelease)
        return rc;
      if (Prerelease.Length == 0)
        return 1;
      if (other.Prerelease.Length == 0)
        return -1;

      var parts = Prerelease.Split('.');
      var otherParts = other.Prerelease.Split('.');
      for (int i = 0; i < Math.Min(parts.Length, otherParts.Length); i++)
      {
        bool numeric = long.TryParse(parts[i], out long number);
        bool otherNumeric = long.TryParse(otherParts[i], out long otherNumber);
        if (numeric && otherNumeric)
          rc = number.CompareTo(otherNumber);
        else if (numeric != otherNumeric)
          rc = numeric ? -1 : 1;
        else
          rc = string.CompareOrdinal(parts[i], otherParts[i]);
        if (rc != 0)
          return Math.Sign(rc);
      }
      return parts.Length.CompareTo(otherParts.Length);
    }
  }
}
