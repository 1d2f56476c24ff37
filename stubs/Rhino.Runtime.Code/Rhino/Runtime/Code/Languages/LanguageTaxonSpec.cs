// Stand-in for the host scripting core (Rhino.Runtime.Code): the taxonomy part of a language spec (developer.implementation.family), any part may be the '*' wild card.

namespace Rhino.Runtime.Code.Languages;

public sealed class LanguageTaxonSpec : IEquatable<LanguageTaxonSpec>
{
  public const string Any = "*";

  /// <summary>A spec of one to three segments; missing leading segments are wild cards.</summary>
  public LanguageTaxonSpec(string id)
  {
    var segments = (string.IsNullOrEmpty(id) ? "*.*.*" : id).Split('.');
    var padded = Enumerable.Repeat(Any, Math.Max(0, 3 - segments.Length)).Concat(segments).ToArray();
    Developer = padded[padded.Length - 3];
    Implementation = padded[padded.Length - 2];
    Family = padded[padded.Length - 1];
    Id = string.Join(".", padded);
  }

  public string Id { get; }
  public string Developer { get; }
  public string Implementation { get; }
  public string Family { get; }

  /// <summary>True when the taxonomy fits this spec, segment by segment ('*' fits any segment).</summary>
  public bool Matches(LanguageTaxon taxon)
  {
    if (taxon is null) return false;
    var other = new LanguageTaxonSpec(taxon.Id);
    return Fits(Developer, other.Developer) && Fits(Implementation, other.Implementation) && Fits(Family, other.Family);
  }

  static bool Fits(string spec, string value) => spec == Any || string.Equals(spec, value, StringComparison.OrdinalIgnoreCase);

  public bool Equals(LanguageTaxonSpec other) => other is not null && string.Equals(Id, other.Id, StringComparison.OrdinalIgnoreCase);
  public override bool Equals(object obj) => Equals(obj as LanguageTaxonSpec);
  public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Id);
  public override string ToString() => Id;
}
