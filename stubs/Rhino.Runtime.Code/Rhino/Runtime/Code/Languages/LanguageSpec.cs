// Stand-in for the host scripting core (Rhino.Runtime.Code): a language specification: a taxonomy and a version, either may hold '*' wild cards.

namespace Rhino.Runtime.Code.Languages;

public class LanguageSpec : IEquatable<LanguageSpec>, IComparable<LanguageSpec>, Rhino.Runtime.Code.Serialization.ISerializable
{
  public static LanguageSpec Any { get; } = new LanguageSpec("*.*.*");
  public static LanguageSpec CSharp { get; } = new LanguageSpec("*.*.csharp");
  public static LanguageSpec VisualBasic { get; } = new LanguageSpec("*.*.vb");
  public static LanguageSpec Python { get; } = new LanguageSpec("*.*.python");
  public static LanguageSpec Python2 { get; } = new LanguageSpec("*.*.python", "2.*");
  public static LanguageSpec Python3 { get; } = new LanguageSpec("*.*.python", "3.*");
  public static LanguageSpec Markdown { get; } = new LanguageSpec("*.*.markdown");
  public static LanguageSpec PlainText { get; } = new LanguageSpec("*.*.text");
  public static LanguageSpec JSON { get; } = new LanguageSpec("*.*.json");
  public static LanguageSpec Yaml { get; } = new LanguageSpec("*.*.yaml");
  public static LanguageSpec Xml { get; } = new LanguageSpec("*.*.xml");
  public static LanguageSpec Ini { get; } = new LanguageSpec("*.*.ini");
  public static LanguageSpec GitDotFile { get; } = new LanguageSpec("*.*.gitdotfile");
  public static LanguageSpec IronPython2 { get; } = new LanguageSpec("*.ironpython.python", "2.*");

  public LanguageSpec(string taxon) : this(taxon, "*") { }

  public LanguageSpec(string taxon, string version) => Set(taxon, version);

  // Made by readers before Read.
  LanguageSpec() : this("*.*.*") { }

  void Set(string taxon, string version)
  {
    m_taxon = string.IsNullOrEmpty(taxon) ? "*.*.*" : taxon;
    m_version = string.IsNullOrEmpty(version) ? "*" : version;
    Taxon = new LanguageTaxonSpec(m_taxon);
    Version = new LanguageVersionSpec(m_version);
  }

  string m_taxon;
  string m_version;

  public LanguageTaxonSpec Taxon { get; private set; }
  public LanguageVersionSpec Version { get; private set; }

  /// <summary>Any language of this spec's family, of any version.</summary>
  public LanguageSpec LanguageFamilySpec => new LanguageSpec($"*.*.{Taxon.Family}");

  /// <summary>Any language of this spec's family with its major version (any version when it has none).</summary>
  public LanguageSpec LanguageFamilyMajorSpec => new LanguageSpec($"*.*.{Taxon.Family}", Version.Major >= 0 ? $"{Version.Major}.*" : "*");

  /// <summary>The spec a snapshot keeps: this taxonomy with the major and minor version.</summary>
  public LanguageSpec LanguageSnaphotSpec => new LanguageSpec(Taxon.Id, Version.Major < 0 ? "*" : Version.Minor < 0 ? $"{Version.Major}.*" : $"{Version.Major}.{Version.Minor}.*");
  public void Read(Rhino.Runtime.Code.Serialization.IReader reader)
  {
    reader.TryReadString("taxon", out var taxon);
    reader.TryReadString("version", out var version);
    Set(taxon, version);
  }

  public void Write(Rhino.Runtime.Code.Serialization.IWriter writer)
  {
    writer.WriteString("taxon", m_taxon);
    writer.WriteString("version", m_version);
  }

  /// <summary>Reads a spec written as "taxon" or "taxon@version" (or "taxon-version", as in file names).</summary>
  public static bool TryParse(string text, out LanguageSpec spec)
  {
    spec = null;
    if (string.IsNullOrWhiteSpace(text)) return false;
    var at = text.IndexOf('@') is var i && i >= 0 ? i : text.IndexOf('-');
    spec = at >= 0 ? new LanguageSpec(text.Substring(0, at), text.Substring(at + 1)) : new LanguageSpec(text);
    return true;
  }

  /// <summary>Orders by taxonomy, then by version.</summary>
  public int CompareTo(LanguageSpec other)
  {
    if (other is null) return 1;
    var c = string.Compare(m_taxon, other.m_taxon, StringComparison.OrdinalIgnoreCase);
    return c != 0 ? c : Version.CompareTo(other.Version);
  }

  /// <summary>True when the identity's taxonomy and version fit this spec's, segment by segment.</summary>
  public virtual bool Matches(LanguageIdentity identity)
  {
    if (identity is null) return false;
    return SegmentsMatch(m_taxon, identity.Taxon.Id, alignRight: true)
        && SegmentsMatch(m_version, identity.Version?.ToString() ?? string.Empty, alignRight: false);
  }

  /// <summary>True when the other spec's taxonomy and version fit this spec's, segment by segment ('*' on either side fits any segment).</summary>
  public virtual bool Matches(LanguageSpec other)
  {
    if (other is null) return false;
    return SegmentsFit(m_taxon, other.m_taxon, alignRight: true)
        && SegmentsFit(m_version, other.m_version, alignRight: false);
  }

  static bool SegmentsFit(string a, string b, bool alignRight)
  {
    if (a == "*" || b == "*") return true;
    var s = a.Split('.');
    var v = b.Split('.');
    int n = Math.Min(s.Length, v.Length);
    for (int i = 0; i < n; i++)
    {
      var x = s[alignRight ? s.Length - n + i : i];
      var y = v[alignRight ? v.Length - n + i : i];
      if (x == "*" || y == "*") continue;
      if (!string.Equals(x, y, StringComparison.OrdinalIgnoreCase)) return false;
    }
    return true;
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

  public static bool operator ==(LanguageSpec a, LanguageSpec b) => a is null ? b is null : a.Equals(b);
  /// <summary>Ranks by <see cref="CompareTo"/>: a named segment ranks above '*'.</summary>
  public static bool operator >(LanguageSpec a, LanguageSpec b) => a is not null && a.CompareTo(b) > 0;
  public static bool operator <(LanguageSpec a, LanguageSpec b) => b > a;
  public static bool operator !=(LanguageSpec a, LanguageSpec b) => !(a == b);

  public bool Equals(LanguageSpec other)
    => other is not null
    && string.Equals(m_taxon, other.m_taxon, StringComparison.OrdinalIgnoreCase)
    && string.Equals(m_version, other.m_version, StringComparison.OrdinalIgnoreCase);

  public override bool Equals(object obj) => Equals(obj as LanguageSpec);
  public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(m_taxon) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(m_version);
  public override string ToString() => m_version == "*" ? m_taxon : $"{m_taxon}@{m_version}";
}
