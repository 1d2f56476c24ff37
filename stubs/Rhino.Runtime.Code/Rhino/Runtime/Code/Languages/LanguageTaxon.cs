// Stand-in for the host scripting core (Rhino.Runtime.Code): the taxonomy id of a language (vendor.family.language).

namespace Rhino.Runtime.Code.Languages;

public sealed class LanguageTaxon : IEquatable<LanguageTaxon>
{
  public LanguageTaxon(string id) { Id = id ?? string.Empty; }

  public string Id { get; }

  /// <summary>The last segment of the id (the language, e.g. "python").</summary>
  public string Family => Id.Split('.').Last();

  /// <summary>A spec of any taxonomy of this family.</summary>
  public LanguageTaxonSpec OfFamily => new LanguageTaxonSpec(Family);

  public bool Equals(LanguageTaxon other) => other is not null && string.Equals(Id, other.Id, StringComparison.OrdinalIgnoreCase);
  public override bool Equals(object obj) => Equals(obj as LanguageTaxon);
  public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Id);
  public override string ToString() => Id;
}
