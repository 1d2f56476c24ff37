// Stand-in for the host scripting core (Rhino.Runtime.Code): decides the language spec of a script from its location.

namespace Rhino.Runtime.Code.Languages;

/// <remarks>A specifier is also the storage filter of the scripts it specifies (open and save prompts offer it).</remarks>
public interface ILanguageSpecifier : Rhino.Runtime.Code.Storage.IStorageFilter
{
  bool TrySpecify(Uri uri, out LanguageSpec spec);
}
