// Stand-in for the host scripting core (Rhino.Runtime.Code): a language as the registry lists it (in the stand-in every registered language is loaded, so an entry holds its language).

namespace Rhino.Runtime.Code.Languages;

public class LanguageRegistryEntry
{
  public LanguageRegistryEntry(ILanguage language) { Language = language; }

  public ILanguage Language { get; }
  public LanguageIdentity Id => Language.Id;
  public LanguageCapabilities Capabilities => Language.Capabilities;
  public IEnumerable<ILanguageSpecifier> Specifiers => Language.Specifiers;

  public override string ToString() => Id.ToString();
}
