// Stand-in for the host scripting core (Rhino.Runtime.Code): the version part of a language spec (major.minor.patch.build); a part of -1 is the '*' wild card.

namespace Rhino.Runtime.Code.Languages;

public sealed class LanguageVersionSpec : IEquatable<LanguageVersionSpec>, IComparable<LanguageVersionSpec>
{
  public LanguageVersionSpec(string version)
  {
    Text = string.IsNullOrEmpty(version) ? "*" : version;
    var parts = Text.Split('.').Select(p => int.TryParse(p, out var n) ? n : -1).ToArray();
    Major = parts.Length > 0 ? parts[0] : -1;
    Minor = parts.Length > 1 ? parts[1] : -1;
    Patch = parts.Length > 2 ? parts[2] : -1;
    Build = parts.Length > 3 ? parts[3] : -1;
  }

  /// <summary>The version as written, e.g. "3.*" or "*".</summary>
  public string Text { get; }
  public int Major { get; }
  public int Minor { get; }
  public int Patch { get; }
  public int Build { get; }

  public int CompareTo(LanguageVersionSpec other)
  {
    if (other is null) return 1;
    var c = Major.CompareTo(other.Major);
    if (c == 0) c = Minor.CompareTo(other.Minor);
    if (c == 0) c = Patch.CompareTo(other.Patch);
    if (c == 0) c = Build.CompareTo(other.Build);
    return c;
  }

  public bool Equals(LanguageVersionSpec other) => other is not null && string.Equals(Text, other.Text, StringComparison.OrdinalIgnoreCase);
  public override bool Equals(object obj) => Equals(obj as LanguageVersionSpec);
  public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Text);
  public override string ToString() => Text;
}
