// Stand-in for the host scripting core (Rhino.Runtime.Code): the identity of a language: name, taxonomy and version; a language spec of that taxonomy and version.

namespace Rhino.Runtime.Code.Languages;

public sealed class LanguageIdentity : LanguageSpec, IEquatable<LanguageIdentity>
{
  public LanguageIdentity(string name, string taxon, Version version) : base(taxon, version?.ToString())
  {
    Name = name;
    Taxon = new LanguageTaxon(taxon);
    Version = version;
  }

  public string Name { get; }
  public new LanguageTaxon Taxon { get; }
  public new Version Version { get; }

  public bool Equals(LanguageIdentity other) => other is not null && Taxon.Equals(other.Taxon) && Equals(Version, other.Version);
  public string GetNameWithVersion() => Version is null ? Name : $"{Name} {Version}";

  public override string ToString() => $"{Taxon.Id}@{Version}";
}
