// Stand-in for the host scripting core (Rhino.Runtime.Code): identity of a kind of package environments.

namespace Rhino.Runtime.Code.Environments;

public sealed class EnvironsIdentity : EnvironsSpec
{
  public EnvironsIdentity(string name, string id) : base(id)
  {
    Name = name;
  }

  public string Name { get; }

  /// <summary>The taxonomy of the environments' language.</summary>
  public LanguageTaxon Taxon => new LanguageTaxon(Id);

  public override string ToString() => Id;
}
