// Stand-in for the host scripting core (Rhino.Runtime.Code): a language specification: a taxonomy and a version, either may hold '*' wild cards.

namespace Rhino.Runtime.Code.Languages;

public class LanguageSpec : IEquatable<LanguageSpec>
{
  public static LanguageSpec Any { get; } = new LanguageSpec("*.*.*");
  public static LanguageSpec CSharp { get; } = new LanguageSpec("*.*.csharp");
  public static LanguageSpec VisualBasic { get; } = new LanguageSpec("*.*.vb");
  public static LanguageSpec Python { get; } = new LanguageSpec("*.*.python");
  public static LanguageSpec Python2 { get; } = new LanguageSpec("*.*.python", "2.*");
  public static LanguageSpec Python3 { get; } = new LanguageSpec("*.*.python", "3.*");

  public LanguageSpec(string taxon) : this(taxon, "*") { }

  public LanguageSpec(string taxon, string version)
  {
    Taxon = string.IsNullOrEmpty(taxon) ? "*.*.*" : taxon;
    Version = string.IsNullOrEmpty(version) ? "*" : version;
  }

  public string Taxon { get; }
  public string Version { get; }

  /// <summary>True when the identity's taxonomy and version fit this spec's, segment by segment.</summary>
  public virtual bool Matches(LanguageIdentity identity)
  {
    if (identity is null) return false;
    return SegmentsMatch(Taxon, identity.Taxon.Id, alignRight: true)
        && SegmentsMatch(Version, identity.Version?.ToString() ?? string.Empty, alignRight: false);
  }

  // A '*' segment matches any one segment; a spec with fewer segments than the value
  // matches the value's last (taxonomy) or first (version) segments.
  static bool SegmentsMatch(string spec, string value, bool alignRight)
  {
    if (spec == "*") return true;
    var s = spec.Split('.');
    var v = value.Split('.');
    if (s.Length > v.Length) return false;
    int offset = alignRight ? v.Length - s.Length : 0;
    for (int i = 0; i < s.Length; i++)
    {
      if (s[i] == "*") continue;
      if (!string.Equals(s[i], v[i + offset], StringComparison.OrdinalIgnoreCase)) return false;
    }
    return true;
  }

  public static implicit operator LanguageSpec(LanguageIdentity identity)
    => identity is null ? null : new LanguageSpec(identity.Taxon.Id, identity.Version?.ToString());

  public static bool operator ==(LanguageSpec a, LanguageSpec b) => a is null ? b is null : a.Equals(b);
  public static bool operator !=(LanguageSpec a, LanguageSpec b) => !(a == b);

  public bool Equals(LanguageSpec other)
    => other is not null
    && string.Equals(Taxon, other.Taxon, StringComparison.OrdinalIgnoreCase)
    && string.Equals(Version, other.Version, StringComparison.OrdinalIgnoreCase);

  public override bool Equals(object obj) => Equals(obj as LanguageSpec);
  public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Taxon) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(Version);
  public override string ToString() => Version == "*" ? Taxon : $"{Taxon}@{Version}";
}
