// Stand-in for the host scripting core (Rhino.Runtime.Code): finds the specs to compare with the registered languages for a spec.

namespace Rhino.Runtime.Code.Languages;

public interface ILanguageResolver
{
  IEnumerable<LanguageSpec> GetSpecs(LanguageSpec spec);
}
