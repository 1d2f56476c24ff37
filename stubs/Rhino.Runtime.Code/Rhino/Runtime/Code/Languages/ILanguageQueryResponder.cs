// Stand-in for the host scripting core (Rhino.Runtime.Code): answers a language's questions while the caller waits for it to load.

namespace Rhino.Runtime.Code.Languages;

public interface ILanguageQueryResponder
{
}
