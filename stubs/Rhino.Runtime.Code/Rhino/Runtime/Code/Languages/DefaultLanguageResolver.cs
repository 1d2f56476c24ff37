// Stand-in for the host scripting core (Rhino.Runtime.Code): the resolver that compares a spec with itself; platforms add others.

namespace Rhino.Runtime.Code.Languages;

public class DefaultLanguageResolver : ILanguageResolver
{
  public IEnumerable<LanguageSpec> GetSpecs(LanguageSpec spec) => GetComparingSpecs(spec);

  protected virtual IEnumerable<LanguageSpec> GetComparingSpecs(LanguageSpec spec)
  {
    yield return spec;
  }
}
