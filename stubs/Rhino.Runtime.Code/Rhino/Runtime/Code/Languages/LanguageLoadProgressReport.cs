// Stand-in for the host scripting core (Rhino.Runtime.Code): the progress of loading a language.

namespace Rhino.Runtime.Code.Languages;

public class LanguageLoadProgressReport
{
}
