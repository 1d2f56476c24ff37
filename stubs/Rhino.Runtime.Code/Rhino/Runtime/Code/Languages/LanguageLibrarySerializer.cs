// Stand-in for the host scripting core (Rhino.Runtime.Code): reads and writes language libraries.

namespace Rhino.Runtime.Code.Languages;

public abstract class LanguageLibrarySerializer : DataSerializer<ILanguageLibrary>
{
}
