/*
 * Wraps a version string parsed either as a semantic version or as a strict four-part
 * System.Version. It keeps whichever parsed object succeeded, along with its raw and normalised
 * text. Comparison uses the stored object when both sides are the same kind. Otherwise the
 * four-part side is turned into a three-part semantic version, and its Revision breaks ties.
 */
using System;
using System.Text.RegularExpressions;

namespace Yak.Helpers
{
  /// <summary>
  /// A mutable SemVer2-compatible version number.
  /// Can be null as well.
  /// </summary>
  public class VersionNumber : IComparable<VersionNumber>, IEquatable<VersionNumber>
  {
    private string _string;
    private string _normalised;

    private SemanticVersion _semver;
    private Version _sysver;

    /// <summary>
    /// Returns null if either null or parsing failed.
    /// </summary>
    public static explicit operator VersionNumber(string str)
    {
      VersionNumber number;
      // Any parse failure, including null or blank input, yields null instead of throwing.
      if (TryParse(str, out number)) return number;
      return null;
    }

    internal VersionNumber() { }

    public int Major { get; private set; }
    public int Minor { get; private set; }
    public int Patch { get; private set; }
    public int Revision { get; private set; }

    /// <summary>
    /// Alias of Patch, matching System.Version naming, where the third number is called Build.
    /// </summary>
    public int Build
    {
      get { return Patch; }
      private set { Patch = value; }
    }

    /// <summary>
    /// Empty if not a prerelease.
    /// </summary>
    public string Prerelease { get; private set; }
    /// <summary>
    /// Empty if none.
    /// </summary>
    public string BuildMetadata { get; private set; }

    public bool IsPrerelease { get { return !string.IsNullOrEmpty(Prerelease); } }

    public override string ToString()
    {
      return _string;
    }

    public string ToNormalisedString()
    {
      return _normalised;
    }

    public bool IsSemVer { get { return _semver != null; } }

    /// <summary>
    /// Tries to parse a string.
    /// </summary>
    /// <example>1</example>
    /// <example>1.2</example>
    /// <example>1.2.3</example>
    /// <example>1.2.3.4-alpha0000001+build_5-asdf</example>
    public static bool TryParse(string version, out string safeVersion, bool normalise = true)
    {
      safeVersion = null;
      VersionNumber number;
      var success = TryParse(version, out number);
      if (!success)
      {
        return success;
      }
      safeVersion = normalise ? number.ToNormalisedString() : number.ToString();
      return true;
    }

    /// <summary>
    /// Tries to parse a string.
    /// </summary>
    /// <example>1</example>
    /// <example>1.2</example>
    /// <example>1.2.3</example>
    /// <example>1.2.3.4-alpha0000001+build_5-asdf</example>
    public static bool TryParse(string str, out VersionNumber version)
    {
      version = null;
      // Null, empty or whitespace input fails before either parser is tried.
      if (string.IsNullOrWhiteSpace(str)) return false;

      SemanticVersion semver;
      if (SemanticVersion.TryParse(str, out semver))
      {
        version = FromSemanticVersion(semver);
        return true;
      }

      Version sysver;
      // Reached only when semantic parsing fails; both the pattern and Version.TryParse must
      // accept, so "1.2" fails here.
      if (_four.Match(str).Success && Version.TryParse(str, out sysver))
      {
        version = FromSystemVersion(sysver);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Each of the four components is 0 or a number without a leading zero, and the anchors reject
    /// surrounding text.
    /// </summary>
    private static readonly Regex _four = new Regex(@"^(([1-9]\d*|0))\.(([1-9]\d*|0))\.(([1-9]\d*|0))\.(([1-9]\d*|0))$");

    private static VersionNumber FromSemanticVersion(SemanticVersion semver)
    {
      return new VersionNumber
      {
        Major = semver.Major,
        Minor = semver.Minor,
        Patch = semver.Patch,
        Prerelease = semver.Prerelease,
        BuildMetadata = semver.Build,
        _string = semver.ToString(),
        _normalised = semver.ToNormalisedString(),
        _semver = semver
      };
    }

    private static VersionNumber FromSystemVersion(Version sysver)
    {
      return new VersionNumber
      {
        Major = sysver.Major,
        Minor = sysver.Minor,
        Patch = sysver.Build,
        Revision = sysver.Revision,
        _string = sysver.ToString(),
        _normalised = sysver.Revision == 0
                ? string.Format("{0}.{1}.{2}", sysver.Major, sysver.Minor, sysver.Build)
                : sysver.ToString(),
        _sysver = sysver
      };
    }

    public int CompareTo(VersionNumber other)
    {
      // other must be non-null, since its IsSemVer is read directly.
      if (IsSemVer && other.IsSemVer)
      {
        return _semver.CompareTo(other._semver);
      }
      if (!IsSemVer && !other.IsSemVer)
      {
        return _sysver.CompareTo(other._sysver);
      }

      // Mixed kinds: the four-part side becomes a semantic version of Major.Minor.Build with empty
      // prerelease and build text.
      if (IsSemVer)
      {
        var semver = _semver.CompareTo(new SemanticVersion(other.Major, other.Minor, other.Build, "", ""));
        if (semver == 0 && other.Revision > 0)
        {
          semver--;
        }
        return semver;
      }
      else
      {
        var semver = new SemanticVersion(Major, Minor, Build, "", "").CompareTo(other._semver);
        // Mirror case: this side is four-part, so a nonzero revision on a tie returns 1.
        if (semver == 0 && Revision > 0)
        {
          semver++;
        }
        return semver;
      }
    }

    public bool Equals(VersionNumber other)
    {
      // Equality means CompareTo returns 0, not matching text, and null is never equal.
      return !ReferenceEquals(other, null) && CompareTo(other) == 0;
    }

    public override int GetHashCode()
    {
      return _normalised.GetHashCode();
    }
  }
}
