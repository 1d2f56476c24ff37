// Stand-in for the host scripting core (Rhino.Runtime.Code): answers a language's questions and listens to its progress while it loads.

namespace Rhino.Runtime.Code.Languages;

public abstract class LanguageQueryResponder : ILanguageQueryResponderAsync
{
}
