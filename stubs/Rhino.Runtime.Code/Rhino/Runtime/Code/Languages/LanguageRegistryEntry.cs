// Stand-in for the host scripting core (Rhino.Runtime.Code): a language as the registry lists it.

namespace Rhino.Runtime.Code.Languages;

public class LanguageRegistryEntry
{
}
