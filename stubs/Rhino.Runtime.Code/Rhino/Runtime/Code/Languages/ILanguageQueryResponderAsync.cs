// Stand-in for the host scripting core (Rhino.Runtime.Code): answers a language's questions (install packages?) while it loads.

namespace Rhino.Runtime.Code.Languages;

public interface ILanguageQueryResponderAsync
{
}
