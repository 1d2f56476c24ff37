// Stand-in for the host scripting core (Rhino.Runtime.Code): the identity of a language: name, taxonomy and version.

namespace Rhino.Runtime.Code.Languages;

public sealed class LanguageIdentity : IEquatable<LanguageIdentity>
{
  public LanguageIdentity(string name, string taxon, Version version)
  {
    Name = name;
    Taxon = new LanguageTaxon(taxon);
    Version = version;
  }

  public string Name { get; }
  public LanguageTaxon Taxon { get; }
  public Version Version { get; }

  public bool Equals(LanguageIdentity other) => other is not null && Taxon.Equals(other.Taxon) && Equals(Version, other.Version);
  public override bool Equals(object obj) => Equals(obj as LanguageIdentity);
  public override int GetHashCode() => Taxon.GetHashCode() ^ (Version?.GetHashCode() ?? 0);
  public string GetNameWithVersion() => Version is null ? Name : $"{Name} {Version}";

  public override string ToString() => $"{Taxon.Id}@{Version}";
}
