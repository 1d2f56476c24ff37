// Stand-in for the host scripting core (Rhino.Runtime.Code): a scripting language registered with the core.
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Languages;

public interface ILanguage : IEquatable<ILanguage>
{
  LanguageIdentity Id { get; }
  ProgressStatus<ILanguage> Status { get; }
  LanguageCapabilities Capabilities { get; }
  IEnumerable<ILanguageSpecifier> Specifiers { get; }
  IRuntime Runtime { get; }
  IEnvirons Environs { get; }
  ISupport Support { get; }

  Code CreateCode();
  Code CreateCode(Guid id);
  Code CreateCode(string text);
  Code CreateCode(Guid id, string text);
  Code CreateCode(Guid id, IStorage storage);
  LanguageStoredLibrary CreateLibrary(Uri uri);
  LanguageSourceLibrary CreateLibrary(string name);

  /// <summary>Asks the language's specifiers for the spec of <paramref name="code"/>.</summary>
  bool TryQuerySpecs(ICode code, out LanguageSpec spec);
}
