// Stand-in for the host scripting core (Rhino.Runtime.Code): names a kind of package environments (e.g. "wheel").

namespace Rhino.Runtime.Code.Environments;

public class EnvironsSpec
{
  public EnvironsSpec(string id) { Id = id; }

  public string Id { get; }

  /// <summary>The taxonomy of the environments' language.</summary>
  public LanguageTaxon Taxon => new LanguageTaxon(Id);

  public bool Matches(EnvironsSpec other) => other is not null && string.Equals(Id, other.Id, StringComparison.OrdinalIgnoreCase);

  public override string ToString() => Id;
}
