// Stand-in for the host scripting core (Rhino.Runtime.Code): a language as the registry lists it (in the stand-in every registered language is loaded, so an entry holds its language).
// An entry is used as its language (the node editors' script contexts list the supported languages as entries).
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Languages;

public class LanguageRegistryEntry : ILanguage
{
  public LanguageRegistryEntry(ILanguage language) { Language = language; }

  public ILanguage Language { get; }
  public LanguageIdentity Id => Language.Id;
  public LanguageCapabilities Capabilities => Language.Capabilities;
  public IEnumerable<ILanguageSpecifier> Specifiers => Language.Specifiers;

  public ProgressStatus<ILanguage> Status => Language.Status;
  public IRuntime Runtime => Language.Runtime;
  public IEnvirons Environs => Language.Environs;
  public ISupport Support => Language.Support;
  public Code CreateCode() => Language.CreateCode();
  public Code CreateCode(Guid id) => Language.CreateCode(id);
  public Code CreateCode(string text) => Language.CreateCode(text);
  public Code CreateCode(Guid id, string text) => Language.CreateCode(id, text);
  public Code CreateCode(Guid id, IStorage storage) => Language.CreateCode(id, storage);
  public LanguageStoredLibrary CreateLibrary(Uri uri) => Language.CreateLibrary(uri);
  public LanguageSourceLibrary CreateLibrary(string name) => Language.CreateLibrary(name);
  public bool TryQuerySpecs(ICode code, out LanguageSpec spec) => Language.TryQuerySpecs(code, out spec);

  /// <summary>An entry equals its language (and every entry of it).</summary>
  public bool Equals(ILanguage other) => Language.Equals(other is LanguageRegistryEntry entry ? entry.Language : other);
  public override bool Equals(object obj) => obj is ILanguage other && Equals(other);
  public override int GetHashCode() => Language.GetHashCode();

  public override string ToString() => Id.ToString();
}
