// Stand-in for the host scripting core (Rhino.Runtime.Code): identity of a parameter value converter.

namespace Rhino.Runtime.Code.Execution;

public sealed class ParamConverterIdentity
{
  public ParamConverterIdentity(Guid id, string name, string source)
  {
    Id = id;
    Name = name;
    Source = source;
  }

  public Guid Id { get; }
  public string Name { get; }
  public string Source { get; }

  /// <summary>The taxonomy of the source (vendor.family.language), e.g. to tell which host's converters these are.</summary>
  public LanguageTaxon Taxon => new LanguageTaxon(Source);

  public override string ToString() => Name;
}
